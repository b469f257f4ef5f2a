/*
 * Spawns a burst at a world position converted to pixels: four fast particles in a cross plus ten
 * slower ambient ones. The texture is loaded per instance in the constructor and is used only by
 * the ambient particles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Engine;

namespace VELDARIX
{
	public class MonsterDeathEffectEmitter : ParticleEmitter
	{
        Texture2D Texture { get; set; }
		public MonsterDeathEffectEmitter(Vector2 world_pos) : base(Engine.Globals.Graphics.GraphicsDevice, 0.0f, true)
		{
            Position = Engine.Utility.WorldToPixelUnits(world_pos, _device.Viewport);
            Texture = Globals.Content.Load<Texture2D>("Textures\\particle");
		}

        protected override void SpawnParticles()
        {
            Vector2 main_dir = Vector2.Normalize( ParticleEmitterUtils.RandomVec2() ) * 500.0f;
            Vector2 main_dir1 = -main_dir;
            // Crossing (x, y, 0) with (0, 0, -1) gives (-y, x, 0), a 90 degree turn, so a main
            // direction of (500, 0) yields (0, 500) and the four particles are evenly spaced.
            Vector3 cross = Vector3.Cross(new Vector3(main_dir, 0), new Vector3(0, 0, -1));
            Vector2 main_dir2 = new Vector2(cross.X, cross.Y);
            Vector2 main_dir3 = -main_dir2;

            AddParticle(new HitMainParticle(_device, Position, main_dir, 0.3f));
            AddParticle(new HitMainParticle(_device, Position, main_dir1, 0.3f));
            AddParticle(new HitMainParticle(_device, Position, main_dir2, 0.3f));
            AddParticle(new HitMainParticle(_device, Position, main_dir3, 0.3f));

            for(int ii = 0; ii < 10; ++ii)
            {
                var dir = Vector2.Normalize(ParticleEmitterUtils.RandomVec2()) * 250.0f;
                AddParticle(new HitAmbientParticle(_device, Position, dir, 0.1f, 0.3f, Texture));
            }
        }
	}
}
