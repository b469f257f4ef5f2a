/*
 * Produces a burst of short-lived red-orange particles that follow an entity on screen.
 * DeathEffectEmitter converts the entity's world position to pixels on each update, and each spawn
 * adds two DeathEffectParticle instances scattered around that point. Each particle starts its
 * colour, scale and alpha animations in its constructor and copies their current values into its
 * drawing state on every update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using Engine;

namespace VELDARIX.Effects
{
    class DeathEffectParticle : Particle
    {
        private ColorLERPAnimation _colorAnimation;
        private FloatLERPAnimation _scaleAnimation;
        private FloatLERPAnimation _alphaAnimation;

        public DeathEffectParticle( GraphicsDevice device, Vector2 pos, float initial_scale )
        {
            Texture = Globals.Content.Load<Texture2D>( @"Textures\particle" );

            Position = pos;
            // A random direction scaled by a random factor and by 10; Update applies it in pixels
            // per second of game time.
            Velocity = ParticleEmitterUtils.RandomVec2() * ParticleEmitterUtils.RandomFloat() * 10;
            _lifespan = 0.5f;

            List<ColorKey> colorKeys = new List<ColorKey>();
            colorKeys.Add( new ColorKey( new Color( 251, 43, 32, 255 ), _lifespan ) );
            colorKeys.Add( new ColorKey( new Color( 254, 119, 29, 255 ), _lifespan ) );

            _colorAnimation = new ColorLERPAnimation( colorKeys, false );
            _colorAnimation.Start();

            // Scale keys run from initial_scale to half of it and then to 0; the same list object
            // is cleared and refilled below for the alpha keys, which run from 0.2 to 0.
            List<FloatKey> scaleKeys = new List<FloatKey>();
            scaleKeys.Add( new FloatKey( initial_scale, _lifespan ) );
            scaleKeys.Add( new FloatKey( initial_scale/2, _lifespan ) );
            scaleKeys.Add( new FloatKey( 0.0f, 1000 ) );

            _scaleAnimation = new FloatLERPAnimation( scaleKeys, false );
            _scaleAnimation.Start();

            scaleKeys.Clear();
            scaleKeys.Add( new FloatKey( 0.2f, _lifespan ) );
            scaleKeys.Add( new FloatKey( 0.0f, _lifespan ) );
            scaleKeys.Add( new FloatKey( 0.0f, 1000 ) );

            _alphaAnimation = new FloatLERPAnimation( scaleKeys, false );
            _alphaAnimation.Start();
        }

        public override void Update( GameTime time )
        {
            base.Update( time );

            _colorAnimation.Update( time );
            _scaleAnimation.Update( time );
            _alphaAnimation.Update( time );

            Color = _colorAnimation.Color;
            Scale = _scaleAnimation.Value;
            Alpha = _alphaAnimation.Value;
            // Moves by velocity times the frame's elapsed seconds, e.g. velocity (6, -4) over 1/60
            // s moves by (0.1, -0.067).
            Position = Position + Velocity * (float)time.ElapsedGameTime.TotalSeconds;
        }
    }

    public class DeathEffectEmitter : ParticleEmitter
    {
        Entity _entity;

        public DeathEffectEmitter( Entity entity )
            : base( Globals.Graphics.GraphicsDevice, 0.01f, 4.0f )
        {
            _entity = entity;
        }

        public override bool Update( GameTime time )
        {
            // Re-centres the emitter on the entity every frame so particles spawn where it is now;
            // base.Update's result is returned unchanged.
            Position = Utility.WorldToPixelUnits( _entity.Position, _device.Viewport );
            return base.Update( time );
        }

        protected override void SpawnParticles()
        {
            AddParticle( GenerateParticle() );
            AddParticle( GenerateParticle() );
        }

        protected Particle GenerateParticle()
        {
            // Each axis is offset by 32 times a RandomFloat value, scattering start points around
            // the emitter position.
            Vector2 pos = new Vector2( Position.X + 32 * ParticleEmitterUtils.RandomFloat(),
                                       Position.Y + 32 * ParticleEmitterUtils.RandomFloat() );
            return new DeathEffectParticle( _device, pos, 1.0f );
        }
    }
}
