/*
 * Spawns monsters at a fixed point on the base spawner's timer, using its current factory, and
 * plays a one-shot sprite animation timed to end as the spawn happens.
 */
using System.Collections.Generic;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VELDARIX
{
    public interface ISpawner
    {
        void Update(GameTime game_time);
        void Draw(SpriteBatch batch);
    }

    public class MonsterSpawner : Spawner<Monster>
    {
        public Sprite Sprite { get; set; }

        public MonsterSpawner(Level level, float x, float y, Sprite sprite, List<IEntityFactory<Monster>> fac_in, float spawn_time)
            : base(level, x, y, fac_in, spawn_time)
        {
            this.Sprite = sprite;
            // The animation is held stopped and non-looping so it plays once, only when Update
            // starts it.
            Sprite.Looping = false;
            Sprite.Texture.Stop();
        }

        public override void Update(GameTime game_time)
        {
            base.Update(game_time);

            // Start the spawn animation early so that it finishes 
            // at the same time the monsters spawn in.
            if (this.ElapsedTime >= this.SpawnTime - 0.5f && !bReset)
            {
                bReset = true;
                Sprite.Texture.Reset();
                Sprite.Texture.Play();
            }

            Sprite.Update(game_time);
        }

        public override void OnSpawn()
        {
            var monster = this.CurFac.Create(this.Level);
            var spawn_pos = this.Position;

            // Y grows by the monster's bounds height divided by 1.3, converted from pixels to
            // world units, e.g. a 130-pixel-tall monster moves down by 100 pixels' worth.
            spawn_pos.Y += this.CurFac.GetMonsterBounds().Height / 1.3f / Engine.Constants.PixelsPerMeter;
            monster.Position = spawn_pos;
            // Monsters spawned with X above 9.142858 get direction -1, all others 1.
            monster.Direction = Position.X > 9.142858f ? -1 : 1;
            this.Level.SpawnMonster(monster);
        }

        public override void Draw(SpriteBatch batcher)
        {
            Sprite.Draw(batcher, Position);
        }
    }
}
