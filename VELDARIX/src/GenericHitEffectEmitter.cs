/*
 * Spawns a burst of ten small particles flying outward at 250 units per direction from a world
 * position converted to pixel coordinates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Engine;

namespace VELDARIX
{
	public class GenericHitEffectEmitter : ParticleEmitter
	{
        /// <summary>
        /// Shared by every instance and loaded on the first read of Texture, so the content load
        /// happens once.
        /// </summary>
        static Texture2D _tex;
        Texture2D Texture
        {
            get
            {
                if(_tex == null)
                {
                    _tex = Globals.Content.Load<Texture2D>("Textures\\particle");
                }
                return _tex;
            }
        }
		public GenericHitEffectEmitter(Vector2 world_pos) : base(Engine.Globals.Graphics.GraphicsDevice, 0.0f, true)
		{
            Position = Engine.Utility.WorldToPixelUnits(world_pos, _device.Viewport);
		}

        protected override void SpawnParticles()
        {
            for(int ii = 0; ii < 10; ++ii)
            {
                AddParticle( GenerateParticle() );
            }
        }

        protected Particle GenerateParticle()
        {
            var dir = Vector2.Normalize(ParticleEmitterUtils.RandomVec2()) * 250.0f;
            // Each direction is random with a fixed length of 250; the third argument is 0.1 plus
            // 0.2 times a random float, while the fourth stays at 0.15.
            return new HitAmbientParticle(_device, Position, dir, 0.1f + 0.2f * ParticleEmitterUtils.RandomFloat(), 0.15f, Texture);
        }
	}
}
