/*
 * Draws a health bar whose visible width eases toward a target fraction instead of jumping, and
 * whose tint blinks between white and black while health is below 30 per cent. Update moves the
 * shown fraction by a spring step proportional to the gap, then crops the texture to that width.
 * Draw renders the cropped slice flipped horizontally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using Engine;

namespace VELDARIX
{
    public class HPBar
    {
        private Texture2D _tex;
        private Rectangle _dest, _source;
        private float _origWidth;
        private float _curPercentWidth;
        /// <summary>
        /// Shared by every bar; a larger value closes the gap faster.
        /// </summary>
        private static float _springConstant = 5.0f;

        private ColorLERPAnimation _blinkAnimation;

        public HPBar( Texture2D tex, Vector2 pos )
        {
            _tex = tex;
            _origWidth = _tex.Width;
            _curPercentWidth = 1.0f;
            _dest = new Rectangle( (int)pos.X, (int)pos.Y, tex.Width, tex.Height );
            _source = new Rectangle( 0, 0, tex.Width, tex.Height );

            List<ColorKey> colors = new List<ColorKey>();
            colors.Add( new ColorKey( new Color( 255, 255, 255, 255 ), 0.5f ) );
            colors.Add( new ColorKey( new Color( 0, 0, 0, 255 ), 0.5f ) );

            _blinkAnimation = new ColorLERPAnimation( colors, true );
            _blinkAnimation.Start();
        }

        public void Update( float percent, GameTime time )
        {
            // Only an upper clamp is applied, so values above full health draw as a full bar.
            percent = Math.Min( percent, 1.0f );

            // a+k(v-_curPercentWidth) = switch over to update
            // https://en.wikipedia.org/wiki/Euler_method
            float deltaV = _springConstant * (_curPercentWidth - percent);
            // Example: shown 1.0, target 0.5, k 5 and a frame of 1/60 s give a step of 2.5/60 ≈
            // 0.042, so the bar reads 0.958; both the gap and the step shrink each frame.
            float deltaT = deltaV * (float)time.ElapsedGameTime.TotalSeconds;

            // The Max and Min clamps stop a step from overshooting the target in either direction;
            // when shown equals target nothing moves.
            if( _curPercentWidth > percent )
                _curPercentWidth = Math.Max( _curPercentWidth - deltaT, percent );
            else if( _curPercentWidth < percent )
                _curPercentWidth = Math.Min( _curPercentWidth - deltaT, percent );

            _dest.Width = (int)(_curPercentWidth * _origWidth);
            _source.Width = _dest.Width;
            // dest keeps its left edge while its width shrinks; source takes the matching
            // right-hand slice of the texture, which Draw then flips.
            _source.X = (int)((1.0f - _curPercentWidth) * _origWidth);

            // The blink only advances below 0.3; above that the current tint is kept.
            if( percent < 0.3f )
                _blinkAnimation.Update( time );
        }

        public void Draw( SpriteBatch batcher )
        {
            batcher.Draw( _tex, _dest, _source, _blinkAnimation.Color,
                            0.0f,   Vector2.Zero, SpriteEffects.FlipHorizontally,   0.0f );
        }
    }
}
