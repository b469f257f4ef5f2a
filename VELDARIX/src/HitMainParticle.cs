using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VELDARIX
{
    /// <summary>
    /// Particle that flies off to "celebrate" when an attack from an entity hits
    /// 
    /// Since this is different from all of the other particles
    /// we have to make a child of it.
    /// </summary>
    class HitMainParticle : Particle
    {
        // composite animations for the different things it does
        protected Engine.ColorLERPAnimation _colorAnimation;
        /// <summary>
        /// Both animations run over _lifespan and are driven by this class's Update, so subclasses
        /// only need to set their keyframes.
        /// </summary>
        protected Engine.FloatLERPAnimation _scaleAnimation;

        // velocity components
        protected Vector2 _velNormalized;
        /// <summary>
        /// Negative, so the quadratic term below opposes motion as drag.
        /// </summary>
        protected float _dragCoefficient = -0.16f;

        /// <summary>
        /// Leaves every field unset. It exists for subclasses that fill in texture, velocity and
        /// animations themselves.
        /// </summary>
        public HitMainParticle()
        {
        }

        /// <summary>
        /// initializes the Orange star-like particles
        /// </summary>
        /// <param name="position">position with which to spawn it (world units)</param>
        /// <param name="velocity">initial velocity</param>
        /// <param name="lifespan">lifespan</param>
        public HitMainParticle(GraphicsDevice device, Vector2 position, Vector2 velocity, float lifespan)
        {
            // standard particle settings
            this.Texture = Globals.Content.Load<Texture2D>("Textures\\particle");
            this.Position = position;
            this.Velocity = velocity;
            // A zero velocity gives NaN here, and the NaN then spreads into Position in Update.
            this._velNormalized = Vector2.Normalize(this.Velocity);
            this._lifespan = lifespan;

            // color animation literally from red -> some shade of orange
            List<ColorKey> colors = new List<ColorKey>();
            colors.Add(new ColorKey(new Color(188, 54, 10, 255), this._lifespan));
            colors.Add(new ColorKey(new Color(239, 160, 44, 255), this._lifespan));
            this._colorAnimation = new ColorLERPAnimation(colors, false);
            this._colorAnimation.Start();

            // scale animation keys
            List<FloatKey> scaleFrames = new List<FloatKey>();
            // Shrinks from 0.4 down to 0.05 across the lifespan.
            scaleFrames.Add(new FloatKey(4.0f / 10, this._lifespan));
            scaleFrames.Add(new FloatKey(.5f / 10, this._lifespan));
            this._scaleAnimation = new FloatLERPAnimation(scaleFrames, false);
            this._scaleAnimation.Start();
        }

        public override void Update(GameTime time)
        {
            // update base (lifetime things)
            base.Update(time);

            // update colors
            this._colorAnimation.Update(time);
            this._scaleAnimation.Update(time);

            // set scale
            this.Color = _colorAnimation.Color;
            base.Scale = this._scaleAnimation.Value;

            // updating the displacement

            // normal kinematics equation scaled by dt
            float dt = (float) time.ElapsedGameTime.TotalSeconds;
            float v = this.Velocity.Length();
            // Quadratic drag magnitude 0.5·v². At speed 100 with dt 1/60 the change is
            // 0.5·10000·0.16/60 ≈ 13.3 against the motion. It is not clamped, so a large v·dt
            // could overshoot and reverse direction.
            Vector2 displacement = .5f * this._velNormalized * v * v;

            // add drag component
            displacement *= _dragCoefficient;

            displacement *= dt;
            this.Velocity += displacement;
            // Velocity is updated before position, so this frame's move already uses the dragged
            // speed.
            this.Position += this.Velocity * (float)time.ElapsedGameTime.TotalSeconds;

        }

    }
}
