 using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Engine;

namespace VELDARIX
{
    /// <summary>
    /// Particle emitter for when the players get health from the giver.
    /// </summary>
    public class HealthEffectEmitter : ParticleEmitter
    {
        // State machine states
        private enum State {RISING, HOVERING, GIVING, DISSIPATING};
        /// <summary>
        /// Flow is RISING, then HOVERING, then GIVING, then DISSIPATING. Update returns false only
        /// after DISSIPATING has hovered for _hoveringTime.
        /// </summary>
        private State _state;

        // times for rising / hovering
        private float _risingTime = 0.5f;
        private float _hoveringTime = 0.25f;

        // travel velocities
        private float _risingVel = -50f;
        /// <summary>
        /// Multiplies a random vector each frame, so hovering is a jitter of up to this many pixels
        /// per frame rather than a steady drift.
        /// </summary>
        private float _hoveringVel = 2f;

        private float _stateTimer;

        // entity we are giving to
        Entity _givingEntity;

        // const of spring stuff
        private float _givingSpringConstant = 0.01f;
        /// <summary>
        /// Floor on the per-frame step while GIVING. Without it the spring step shrinks near the
        /// target and the emitter would creep toward it.
        /// </summary>
        private float _givingMinVel = 8f;

        /// <summary>
        /// Scale handed to each newly spawned particle. It drops to 0.5 on hovering and 0.4 on
        /// arrival, so later particles are smaller.
        /// </summary>
        private float _initialScale;
        /// <summary>
        /// Stored in pixel units, not world units, because Position is compared against pixel-space
        /// rectangles.
        /// </summary>
        private Vector2 _initialPos;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="world_pos">initial position</param>
        public HealthEffectEmitter(Vector2 world_pos, Entity entity)
            : base(Globals.Graphics.GraphicsDevice,
                  0.03f,
                  false)
        {
            // initial position
            this._initialPos = Utility.WorldToPixelUnits(world_pos, this._device.Viewport);

            // the entity we are giving health too ( needed for where the "giving" pos is )
            this._givingEntity = entity;

            // initial state and state timer 
            this._state = HealthEffectEmitter.State.RISING;
            this._stateTimer = 0f;

            // initial scale
            this._initialScale = 0.9f;
        }

        /// <summary>
        /// updates the emitter
        /// </summary>
        /// <param name="time">time since last frame</param>
        /// <returns>true to keep updating, false to remove itself b/c its dissipated</returns>
        public override bool Update(GameTime time)
        {
            // Per-frame time step, so movement scales with frame time rather than frame count.
            float dt = (float)time.ElapsedGameTime.TotalSeconds;

            // update state timers
            this._stateTimer += dt;
            
            // With a null entity there is no target: GIVING dissipates and the rectangle below is
            // empty.
            Vector2 WP_entity = this._givingEntity == null ? Vector2.Zero : Utility.WorldToPixelUnits(this._givingEntity.Position,this._device.Viewport);

            if (this._state == State.RISING)
            {
                // Linear rise, -50 px spread over 0.5 s. At _stateTimer 0.25 the offset is (0,
                // -25). The last frame can overshoot slightly past -50 before the state switches.
                this.Position = this._initialPos + (new Vector2(0, this._risingVel) * (this._stateTimer / this._risingTime));
                
                // if we are done rising move onto the next state and other prepwork for the next state
                if (this._stateTimer > this._risingTime)
                {
                    this._stateTimer = 0;
                    this._state = HealthEffectEmitter.State.HOVERING;
                    // Only particles spawned after this point get the smaller scale. Particles
                    // already alive keep theirs.
                    this._initialScale = 0.5f;
                }
            }
            else if (this._state == State.HOVERING || this._state == State.DISSIPATING)
            {
                // DISSIPATING reuses the hover jitter and timer, so dying lasts exactly
                // _hoveringTime (0.25 s) after arrival.
                this.Position += ParticleEmitterUtils.RandomVec2() * this._hoveringVel;

                // go to proper state after hovering time finishes
                if (this._stateTimer > this._hoveringTime)
                {
                    this._stateTimer = 0;

                    // either move to giving or if we are above the proper position, dissipate and die
                    if (this._state == State.HOVERING)
                    {
                        this._state = HealthEffectEmitter.State.GIVING;
                    }
                    else
                    {
                        // Returning without calling base.Update ends the emitter this frame.
                        return false;
                    }
                }
            }
            else if (this._state == State.GIVING)
            {
                // if we were given a null entity, just dissipate
                if (this._givingEntity == null)
                {
                    this._stateTimer = 0;
                    // With OneShot set, the base emitter stops producing new particles, so
                    // dissipation only lets existing ones fade.
                    this.OneShot = true;
                    this._state = HealthEffectEmitter.State.DISSIPATING;
                }
                else { 
                    // Spring step is 1% of the remaining distance per frame. At 400 px away that
                    // is a 4 px step, which gets raised to the 8 px minimum.
                    Vector2 disp = WP_entity - this.Position;
                    disp *= this._givingSpringConstant;

                    // Compared squared to avoid a square root. Vector2.Normalize of a zero
                    // displacement yields NaN components, so the emitter must never sit exactly on
                    // the target.
                    if (disp.LengthSquared() < this._givingMinVel * this._givingMinVel)
                    {
                        disp = Vector2.Normalize(disp) * this._givingMinVel;
                    }

                    this.Position += disp;
                }
            }

            // test if we got "close" and there has been at least some time since
            // we've been hovering (else we get strange behavior w/ multiple particles
            // on the player for some amount of time until its hovering)
            Rectangle entityRec = this._givingEntity == null ? Rectangle.Empty : new Rectangle((int)WP_entity.X, (int)WP_entity.Y,
                this._givingEntity.Dimensions.Width, this._givingEntity.Dimensions.Height); 

            // The 0.25 s total-age guard stops a hit during the rise from jumping straight to
            // dissipating. This test runs in every state, including DISSIPATING, so it can re-fire
            // and reset the timer while still inside the rectangle.
            if (entityRec.Contains(new Point((int)this.Position.X, (int)this.Position.Y)) && this.TotalElapsedTime > 0.25f)
            {
                this._stateTimer = 0;
                this._state = HealthEffectEmitter.State.DISSIPATING;
                this.OneShot = true;
                this._initialScale = 0.4f;
            }

            // Base update handles spawning and particle aging, and its result decides whether the
            // emitter is kept.
            return base.Update(time);
        }

        /// <summary>
        /// spawns the particles
        /// </summary>
        protected override void SpawnParticles()
        {
            this.AddParticle(this.GenerateParticle());
        } 

        /// <summary>
        /// generates the actual particle (allows different gravities, etc)
        /// </summary>
        /// <returns>the initialized particle</returns>
        protected Particle GenerateParticle()
        {
            return new HealthEffectParticle(this._device, this.Position, this._initialScale);
        }
    }
}
