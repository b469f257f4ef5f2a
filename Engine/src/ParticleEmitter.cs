/*
 * Base for particle emitters. Update advances time and calls the subclass's SpawnParticles every
 * SpawnTime seconds while the emitter is younger than its lifespan. It then updates the particles,
 * removes dead ones, and reports whether the emitter is still alive. A one-shot emitter spawns
 * once; a timed one keeps spawning until its lifespan passes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public abstract class ParticleEmitter
    {
        protected GraphicsDevice _device;

        protected Vector2 Position { get; set; }
        // Time in seconds to spawn particles
        protected float SpawnTime { get; set; }
        protected bool OneShot { get; set; }
        protected bool ParticlesHaveSpawned { get; private set; }

        private float _spawnTimer;
        private float _age;

        protected float _lifespan;
        protected float TotalElapsedTime { get { return _age; } }

        /// <summary>
        /// Timed emitter: spawning repeats until life_span seconds have passed.
        /// </summary>
        public ParticleEmitter(GraphicsDevice device, float spawn_time, float life_span)
            : this(device, spawn_time, life_span, false)
        { }
        /// <summary>
        /// The lifespan float.MaxValue means age never stops spawning; with oneshot true, only the
        /// first spawn happens.
        /// </summary>
        public ParticleEmitter(GraphicsDevice device, float spawn_time, bool oneshot)
            : this(device, spawn_time, float.MaxValue, oneshot)
        { }

        protected List<Particle> _particles = new List<Particle>();

        private ParticleEmitter(GraphicsDevice device, float spawn_time, float life_span, bool oneshot)
        {
            _device = device;
            SpawnTime = spawn_time;
            OneShot = oneshot;
            _lifespan = life_span;

            _age = 0.0f;
        }

        protected abstract void SpawnParticles();
        protected virtual void AddParticle(Particle particle)
        {
            _particles.Add(particle);
        }

        public virtual bool Update(GameTime time)
        {
            float dt = (float)time.ElapsedGameTime.TotalSeconds;
            _spawnTimer += dt;
            _age += dt;
            // The comparison is strict. With SpawnTime 0.5 and frames of about 0.0167 s, the first
            // spawn comes around the 31st frame.
            if (_spawnTimer > SpawnTime && _age < _lifespan)
            {
                if (!OneShot || (OneShot && !ParticlesHaveSpawned))
                {
                    // Resetting to zero drops any overshoot, so spawns come slightly later than
                    // every SpawnTime.
                    _spawnTimer = 0.0f;
                    SpawnParticles();
                    ParticlesHaveSpawned = true;
                }
            }

            foreach (Particle p in _particles)
                p.Update(time);

            // Dead particles are removed only after all of them have updated, never during the
            // loop.
            _particles.RemoveAll(p => p.IsDead);

            // An emitter that has never spawned stays alive even when empty. A timed emitter whose
            // particles all die before its next spawn also returns false.
            if (_particles.Count == 0 && ParticlesHaveSpawned)
                return false;

            return true;
        }

        public virtual void Draw(SpriteBatch batch)
        {
            foreach (Particle p in _particles)
                p.Draw(batch);
        }
    }
}
