/*
 * Builds the in-game overlay: a health bar per player, a portrait per player slot, a level timer,
 * a centred pop-up message and a full-screen flash. Hud owns one of each. Its Update feeds each
 * bar its player's HP fraction and the timer the level's elapsed seconds, and advances the message
 * and flash animations. Its Draw renders them. HudText is the shared text primitive: it measures
 * its string on assignment so it can centre and outline it. HudTimer and NotifyText wrap it with
 * colour, alpha and scale animations.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using Engine;

namespace VELDARIX
{
    class HudText
    {
        SpriteFont _font;
        string _text;
        Vector2    _textSize;

        public Vector2 Position { get; set; }
        /// <summary>
        /// Setting Text also measures it with the font, keeping _textSize current for centring; the
        /// font has to be set before the first assignment.
        /// </summary>
        public string  Text { get { return _text; } set { _text = value; _textSize = _font.MeasureString( _text ); } }
        public Color   Color { get; set; }
        public float   Scale { get; set; }
        public float   Alpha { get; set; }
        public bool    Center { get; set; }
        public bool    Outline { get; set; }
        public Color   OutlineColor { get; set; }
        public float   OutlineStrength { get; set; }

        public HudText( SpriteFont font, Vector2 pos ) : this( font, pos, "" )
        {
        }

        public HudText( SpriteFont font, Vector2 pos, string text )
        {
            _font = font;
            Position = pos;
            Scale = 1.0f;
            Alpha = 1.0f;
            Color = Color.White;
            // Assigned last, after _font, because the setter measures the string with the font.
            Text = text;
        }

        public void Draw( SpriteBatch batcher )
        {
            Vector2 origin;

            // Centred text uses half the measured size as origin, so Position becomes the middle
            // of the string and scaling grows it about that point.
            if( Center )
                origin = _textSize / 2;
            else
                origin = Vector2.Zero;

            // Outline copies are drawn first so the main text lands on top of them.
            if( Outline )
                DrawOutline( batcher, origin );

            batcher.DrawString( _font, Text, Position, Color * Alpha, 0.0f,
                                origin, Scale, SpriteEffects.None, 0.0f );
        }

        /// <summary>
        /// Four diagonal offsets; each copy is shifted by offset × Scale × OutlineStrength, e.g.
        /// scale 2 and strength 1 put the copies 2 pixels away on each diagonal.
        /// </summary>
        static private Vector2[] _outlineDisplacement = new Vector2[]
        {
            new Vector2( 1.0f, 1.0f ),
            new Vector2( -1.0f, -1.0f),
            new Vector2( -1.0f,  1.0f),
            new Vector2(  1.0f, -1.0f)
        };

        private void DrawOutline( SpriteBatch batcher, Vector2 origin )
        {
            foreach( var disp in _outlineDisplacement )
            {
                batcher.DrawString( _font, Text, (Position + disp * Scale * OutlineStrength), OutlineColor * Alpha, 0.0f,
                    origin, Scale, SpriteEffects.None, 0.0f );
            }
        }
    }

    class HudTimer
    {
        HudText _text;
        /// <summary>
        /// Non-looping colour animation whose keys run from the normal colour through the hurry
        /// colour and back to normal; it plays once per Start.
        /// </summary>
        ColorLERPAnimation blinkAnimation;
        /// <summary>
        /// Minute component of the last blink; it starts at 0, so the first blink happens when the
        /// timer reaches 01:00.
        /// </summary>
        int _lastBlinkedMinute;

        public HudTimer( SpriteFont font, Vector2 pos, Color normalColor, Color hurryColor )
        {
            _text = new HudText( font, pos );
            _text.Color = normalColor;

            List<ColorKey> keys = new List<ColorKey>();
            keys.Add( new ColorKey( normalColor, 0.500f ) );
            keys.Add( new ColorKey( hurryColor, 0.250f ) );
            keys.Add( new ColorKey( hurryColor, 0.000f ) );
            keys.Add( new ColorKey( normalColor, 0.000f ) );

            blinkAnimation = new ColorLERPAnimation( keys, false );
        }

        public void Update( GameTime game_time, float level_time )
        {
            // Fractional seconds are truncated, e.g. 125.7 shows as 02:05.
            int total_seconds = (int)(level_time);
            TimeSpan ts = new TimeSpan( 0, 0, 0, total_seconds, 0 );
            _text.Text = string.Format( "{0:d2}:{1:d2}", ts.Minutes, ts.Seconds );

            // minute rolled over? TIME TO BLINK
            if( _lastBlinkedMinute != ts.Minutes )
            {
                // Starting the animation on every change of the minute component gives one blink
                // per minute.
                blinkAnimation.Start();
                _lastBlinkedMinute = ts.Minutes;
            }

            blinkAnimation.Update( game_time );
            // The text colour is taken from the animation every frame, overriding the normal
            // colour set in the constructor.
            _text.Color = blinkAnimation.Color;
        }

        public void Draw( SpriteBatch batcher )
        {
            _text.Draw( batcher );
        }
    }

    class NotifyText
    {
        HudText _text;
        
        FloatLERPAnimation _alphaAnimation;
        FloatLERPAnimation _scaleAnimation;

        /// <summary>
        /// True while either animation is still running; Hud draws the message only then.
        /// </summary>
        public bool IsActive { get { return _alphaAnimation.IsPlaying || _scaleAnimation.IsPlaying; } }

        public NotifyText( SpriteFont font, Vector2 pos, Color color )
        {
            _text = new HudText( font, pos );
            _text.Center = true;
            _text.Color = color;
            _text.Outline = true;
            _text.OutlineStrength = 1.0f;
            _text.OutlineColor = Color.Black;

            // Alpha fades in, holds at 1, then fades out; scale grows from 0 to 2, holds, then
            // swells to 3 while the text fades.
            List<FloatKey> keys = new List<FloatKey>();

            keys.Add( new FloatKey( 0.0f, 0.2f ) );
            keys.Add( new FloatKey( 1.0f, 0.3f ) );
            keys.Add( new FloatKey( 1.0f, 0.25f ) );
            keys.Add( new FloatKey( 0.0f, 0.25f ) );

            _alphaAnimation = new FloatLERPAnimation( keys, false );
            // The list is cleared and refilled for the scale keys.
            keys.Clear();

            keys.Add( new FloatKey( 0.0f, 0.2f ) );
            keys.Add( new FloatKey( 2.0f, 0.3f ) );
            keys.Add( new FloatKey( 2.0f, 0.25f ) );
            keys.Add( new FloatKey( 3.0f, 0.25f ) );
            
            _scaleAnimation = new FloatLERPAnimation( keys, false );
        }

        public void Update(GameTime time)
        {
            _alphaAnimation.Update( time );
            _scaleAnimation.Update( time );
            _text.Alpha = _alphaAnimation.Value;
            _text.Scale = _scaleAnimation.Value;
        }

        public void Show(string text)
        {
            _text.Text = text;
            // Both animations are restarted and started together so alpha and scale stay in step
            // for the new text.
            _alphaAnimation.Restart();
            _scaleAnimation.Restart();
            _alphaAnimation.Start();
            _scaleAnimation.Start();
        }

        public void Draw( SpriteBatch batcher )
        {
            _text.Draw( batcher );
        }
    }

    public class Hud
    {
        Level                       _level;
        HudTimer                    _timer;
        Dictionary<Player, HPBar>   _hpBars = new Dictionary<Player,HPBar>();
        NotifyText                  _notifyText;
        Dictionary<int, ScreenTexture> _portraits = new Dictionary<int, ScreenTexture>();

        /// <summary>
        /// Full-screen overlay kept at alpha 0 until FlashScreen plays the animation below.
        /// </summary>
        ScreenTexture               _flashTexture;
        FloatLERPAnimation          _flashAnimation;

        public Hud( Level level )
        {
            _level = level;

            SpriteFont font = Globals.Content.Load<SpriteFont>( @"Fonts\timerFont" );

            _timer = new HudTimer( font, new Vector2( 605.0f, 130.0f ), new Color( 107, 107, 107 ), new Color( 255, 64, 64 ) );
            _notifyText = new NotifyText( font, new Vector2( 605.0f, 400.0f ), Color.White );

            _flashTexture = new ScreenTexture( @"Textures\Flash", Vector2.Zero );
            _flashTexture.Alpha = 0.0f;

            List<FloatKey> keys = new List<FloatKey>();
            // Flash alpha rises from 0 to 0.8, falls back to 0 and then holds at 0.
            keys.Add( new FloatKey( 0.0f, 0.08f ) );
            keys.Add( new FloatKey( 0.8f, 0.15f ) );
            keys.Add( new FloatKey( 0.0f, 0.08f ) );
            keys.Add( new FloatKey( 0.0f, 0.08f ) );

            _flashAnimation = new FloatLERPAnimation( keys, false );

            _addPortraits();
        }

        public void AddHPBar(HPBar bar, Player player)
        {
            // Dictionary.Add throws if the same player is added twice.
            _hpBars.Add( player, bar );
        }

        public void ShowText(string text)
        {
            _notifyText.Show( text );
        }

        public void FlashScreen()
        {
            _flashAnimation.Restart();
            _flashAnimation.Start();
        }

        public void Update( GameTime time )
        {
            Player player;

            foreach( var pair in _hpBars )
            {
                player = pair.Key;
                // The float cast avoids integer division, e.g. 30 of 100 HP gives 0.3.
                pair.Value.Update( player.HP / (float)player.MaxHP, time );
            }

            _timer.Update( time, _level.ElapsedTime  );

            _notifyText.Update( time );

            _flashAnimation.Update( time );
            // Alpha is written only while the animation plays, so after the flash ends the texture
            // keeps the last value written.
            if(_flashAnimation.IsPlaying)
                _flashTexture.Alpha = _flashAnimation.Value;
        }

        public void Draw( SpriteBatch batch )
        {
            foreach( var bar in _hpBars.Values )
                bar.Draw( batch );

            foreach(var portrait in _portraits.Values)
                portrait.Draw( batch );

            // The flash is drawn over the bars and portraits but under the message and timer.
            _flashTexture.Draw( batch );

            if( _notifyText.IsActive ) _notifyText.Draw( batch );
            _timer.Draw( batch );
        }

        private void _addPortraits()
        {
            // One portrait per entry in PlayerToCharacter, keyed by player slot; a character type
            // not listed below leaves the path empty.
            foreach(var pair in Common.PlayerToCharacter)
            {
                string path = "";
                if( pair.Value == Common.PlayerTypes.Lucky )
                {
                    path = @"Textures\icon_lucky";
                }
                else if( pair.Value == Common.PlayerTypes.Puddles )
                {
                    path = @"Textures\icon_puddles";
                }
                else if( pair.Value == Common.PlayerTypes.Razzle )
                {
                    path = @"Textures\icon_razzle";
                }
                else if( pair.Value == Common.PlayerTypes.Teddy )
                {
                    path = @"Textures\icon_teddy";
                }

                Vector2 pos;
                // Slots 0 and 1 sit left of the timer and slots 2 and 3 right of it; any other key
                // falls to the slot 3 position.
                switch( pair.Key )
                {
                    case 0:
                        pos = new Vector2( 222, 123 );
                        break;
                    case 1:
                        pos = new Vector2( 429, 123 );
                        break;
                    case 2:
                        pos = new Vector2( 845, 123 );
                        break;
                    case 3:
                    default:
                        pos = new Vector2( 1056, 123 );
                        break;
                }

                _portraits[pair.Key] = new ScreenTexture( path, pos );
                _portraits[pair.Key].SetCentered();
            }
        }
    }
}
