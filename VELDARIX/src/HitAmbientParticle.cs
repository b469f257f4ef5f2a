using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace VELDARIX
{
    /// <summary>
    /// Particle that flies off to "celebrate" when an attack from an entity hits
    /// 
    /// Since this is different from all of the other particles
    /// we have to make a child of it.
    /// </summary>
    class HitAmbientParticle : HitMainParticle
    {
        /// <summary>
        /// Builds its own setup through HitMainParticle's empty constructor, so the texture comes
        /// from the caller instead of being loaded per particle.
        /// </summary>
        public HitAmbientParticle(GraphicsDevice device, Vector2 position, Vector2 velocity, float scale, float lifespan, Texture2D tex)
        {
            this.Texture = tex;
            this.Position = position;
            this.Velocity = velocity;
            // Zero velocity gives NaN here, as in the parent class.
            this._velNormalized = Vector2.Normalize(this.Velocity);
            this._lifespan = lifespan;

            // color animation from red -> translucent white
            List<ColorKey> colors = new List<ColorKey>();
            colors.Add(new ColorKey(new Color(188, 54, 10, 255), this._lifespan));
            // Ends at alpha 50 of 255, so the particle fades to mostly transparent rather than
            // vanishing fully.
            colors.Add(new ColorKey(new Color(255, 255, 255, 50), this._lifespan));
            this._colorAnimation = new ColorLERPAnimation(colors, false);
            this._colorAnimation.Start();

            // scale animation keys
            List<FloatKey> scaleFrames = new List<FloatKey>();
            // The starting scale comes from the caller, and the end scale matches the parent's
            // 0.05.
            scaleFrames.Add(new FloatKey(scale, this._lifespan));
            scaleFrames.Add(new FloatKey(.5f / 10, this._lifespan));
            this._scaleAnimation = new FloatLERPAnimation(scaleFrames, false);
            this._scaleAnimation.Start();
        }
    }
}
