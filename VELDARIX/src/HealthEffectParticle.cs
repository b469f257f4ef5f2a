/*
 * Short-lived particle that drifts at a random velocity while its color, scale and alpha follow
 * key-framed animations over a 1.5 s lifespan. The constructor builds the three animations and
 * starts the color and scale ones. Update advances all three each frame, copies their current
 * values onto the particle, and then moves it by velocity times elapsed seconds.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Engine;

namespace VELDARIX
{
    class HealthEffectParticle : Particle
    {
        public HealthEffectParticle(GraphicsDevice device, Vector2 pos, float initial_scale)
        {
            Texture = Globals.Content.Load<Texture2D>("Textures\\particle");

            Position = pos;
            // A random direction is multiplied by a random factor and by 10, so each particle gets
            // a different speed.
            Velocity = ParticleEmitterUtils.RandomVec2()*ParticleEmitterUtils.RandomFloat()*10;

            _lifespan = 1.5f;

            List<ColorKey> color_keys = new List<ColorKey>();
            color_keys.Add( new ColorKey( new Color(23,180,89,255), _lifespan ));
            color_keys.Add(new ColorKey(new Color(19, 121, 178, 255), _lifespan));
            _colorAnimation = new ColorLERPAnimation(color_keys, false);
            _colorAnimation.Start();

            List<FloatKey> scale_keys = new List<FloatKey>();
            // Scale steps from initial_scale to half of it and then to 0, and the last key of 1000
            // holds it at 0. For example, initial_scale 2 passes through 1 before reaching 0.
            scale_keys.Add(new FloatKey(initial_scale, _lifespan / 3));
            scale_keys.Add(new FloatKey(initial_scale/2, _lifespan / 3));
            scale_keys.Add(new FloatKey(0, 2*_lifespan / 3));
            scale_keys.Add(new FloatKey(0, 1000));
            _scaleAnimation = new FloatLERPAnimation(scale_keys, false);
            _scaleAnimation.Start();

            scale_keys.Clear();
            scale_keys.Add(new FloatKey(1, _lifespan / 2));
            scale_keys.Add(new FloatKey(1, 2*_lifespan / 3));
            scale_keys.Add(new FloatKey(0, _lifespan));
            scale_keys.Add(new FloatKey(0, 1000));
            _alphaAnimation = new FloatLERPAnimation(scale_keys, false);
        }

        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
            base.Update(time);

            _colorAnimation.Update(time);
            _scaleAnimation.Update(time);
            _alphaAnimation.Update(time);

            Color = _colorAnimation.Color;
            Scale = _scaleAnimation.Value;
            Alpha = _alphaAnimation.Value;

            // Velocity is per second, so it is scaled by the frame's elapsed seconds before it is
            // added to the position.
            Position = Position + Velocity*(float)time.ElapsedGameTime.TotalSeconds;
        }

        private ColorLERPAnimation _colorAnimation;
        private FloatLERPAnimation _scaleAnimation;
        private FloatLERPAnimation _alphaAnimation;
    }
}
