/*
 * Base for timed spawners. Update adds up frame time, and once it reaches SpawnTime it calls the
 * subclass's OnSpawn and moves to the next factory in round-robin order. Subclasses create
 * entities through CurFac. A change to SpawnTime made inside OnSpawn applies to the next interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Engine;
using Microsoft.Xna.Framework.Graphics;

namespace VELDARIX
{
    /// <summary>
    /// Base spawner: cycles through its factories and spawns
    /// an entity every SpawnTime seconds.
    /// </summary>
    public abstract class Spawner<T> : ISpawner
    {
        private int _curFac;
        protected bool bReset;
        private List<IEntityFactory<T>> _factories;

        public abstract void OnSpawn();

        public float ElapsedTime
        {
            get;
            set;
        }

        public Vector2 Position
        {
            get;
            set;
        }

        protected float SpawnTime
        {
            get;
            set;
        }

        protected IEntityFactory<T> CurFac
        {
            get
            {
                // Needs at least one factory; with an empty list this index throws.
                return _factories[_curFac];
            }
        }

        protected Level Level
        {
            get;
            set;
        }

        public Spawner(Level level, float x, float y,
            List<IEntityFactory<T>> fac_in, float spawn_time)
        {
            this.Level = level;
            Position = new Vector2(x, y);
            _factories = fac_in;
            SpawnTime = spawn_time;
            ElapsedTime = 0;
            _curFac = 0;
        }

        public virtual void Update(GameTime game_time)
        {
            ElapsedTime += (float)game_time.ElapsedGameTime.TotalSeconds;

            // With SpawnTime 3 and 60 frames a second, the spawn lands on frame 180 and the
            // counter returns to 0, so any time past 3 seconds is dropped. Factories [A, B] are
            // used in the order A, B, A, B.
            if (ElapsedTime >= SpawnTime)
            {
                OnSpawn();

                // move on to the next factory
                _curFac++;
                if (_curFac == _factories.Count)
                    _curFac = 0;

                ElapsedTime = 0;
                bReset = false;
            }
        }

        public virtual void Draw(SpriteBatch batch)
        {
        }
    }
}
