/*
 * A controllable fighter whose base constructor builds the physics body, input component, health
 * and timers, while subclasses fill the animation table and create the sprite. Each frame Update
 * ticks the stun and recovery timers, ages the list of recently struck players, moves the player
 * while it has control, and refreshes the sprite. Contacts arrive through the ground handler,
 * which resolves stomps on monsters, stomps or side bumps between players, and falling hazards.
 * Damage goes through OnHit and TakeDamage, which start the timers or end in OnDeath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Engine;
using VELDARIX.Effects;

namespace VELDARIX
{
    public class Player : Entity
    {
        public Sprite Sprite { get; set; }
        public PlayerPhysicsComponent Physics { get; set; }
        public int Index { get; set; }

        public InputComponent Input { get; set; }

        /// <summary>
        /// Filled by subclass constructors; the timer callbacks and UpdateSprite index it directly,
        /// so every key they use must be present.
        /// </summary>
        internal Dictionary<PlayerAnimation, SpriteTexture> Animations = new Dictionary<PlayerAnimation, SpriteTexture>();

        /// <summary>
        /// Gates movement, jumping and texture selection.
        /// </summary>
        internal bool PlayerControl { get { return CurrentLevel.AllowPlayerControl && !Stunned && !Dead; } }

        internal bool JumpInputActive { get; set; }
        internal Vector2 MoveDir { get; set; }

        public int HP { get; set; }
        public int MaxHP { get; set; }
        public bool Dead { get; set; }

        internal Level CurrentLevel { get; set; }


        /// <summary>
        /// While active, OnHit ignores hits and the alpha flashing plays.
        /// </summary>
        ActionTimer _recoveryTimer;
        FloatLERPAnimation _recoveryAnimation;

        ActionTimer _stunnedTimer;

        public bool Recovering { get { return _recoveryTimer.IsActive; } }
        public bool Stunned { get { return _stunnedTimer.IsActive; } }


        /// <summary>
        /// Holds entities that are no longer coliding, (for a short period of time) so that they don't normally re-collide immediately
        /// </summary>
        class EntityCollisionRec
        {
            private Entity _entity;
            private float _timer;

            public EntityCollisionRec(Entity entity, float time)
            {
                _entity = entity;
                _timer = time;
            }

            public Entity Entity { get { return _entity; } }

            /// <summary>
            /// Returns false once the time drops below zero, telling Player.Update to drop the
            /// record; a 0.2 second record at 60 frames per second lasts about 13 frames.
            /// </summary>
            public bool Update(float dt)
            {
                _timer -= dt;
                if (_timer < 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// OnCollision skips any player listed here so one contact is not handled on consecutive
        /// frames.
        /// </summary>
        List<EntityCollisionRec> _recentlyCollidedEntities = new List<EntityCollisionRec>();

        public Player(int idx, Vector2 startingPos, Level level)
        {
            Index = idx;

            // Add components
            Physics = Globals.Physics.createPlayerCollision(Constants.PlayerWidth, Constants.PlayerHeight, startingPos);
            Physics.Groups = ColFlags.cf_Players;
            Physics.AddGroundHandler(OnCollision);

            //Create Recovery Flashing Animation
            var keys = new List<FloatKey>();
            keys.Add(new FloatKey(1.0f, 0.1f));
            keys.Add(new FloatKey(0.1f, 0.1f));
            keys.Add(new FloatKey(0.1f, 0.0f));
            //alpha keys
            _recoveryAnimation = new FloatLERPAnimation(keys, true);
            Input = new PlayerInputComponent(this);

            HP = 1000;
            MaxHP = 1000;

            _recoveryTimer = new ActionTimer(Common.RecoveryTime.Value,
                () => { _recoveryAnimation.Start(); },
                () => { _recoveryAnimation.Stop(); });

            // While stunned, PlayerControl is false, so UpdateSprite leaves the stun texture in
            // place. These callbacks read Sprite and Animations, which exist only after a subclass
            // constructor has run.
            _stunnedTimer = new ActionTimer(0.35f,
                () =>
                {
                    Sprite.Texture = Animations[PlayerAnimation.pa_Stun];
                },
                () =>
                {
                    Sprite.Texture = Animations[PlayerAnimation.pa_Idle];
                }
            );

            CurrentLevel = level;
        }

        /// <summary>
        /// Returning false drops the physical response for this contact; contacts with no entity or
        /// another entity type return true and are kept.
        /// </summary>
        private bool OnCollision(CollisionInfo col_info)
        {
            var col_entity = col_info.Collider.Entity;
            if (col_entity != null)
            {
                if (col_entity is Monster)
                {
                    // A monster touched from the side or below is ignored here; a stomp kills it,
                    // heals this player and bounces it.
                    if (!EntityBouncedOn(col_entity, col_info.Normal))
                        return false;

                    ((Monster)col_entity).OnDeath(this);
                    GainHealth();

                    DoBounce();

                    return false;
                }
                else if (col_entity is Player)
                {
                    Player other_player = (Player)col_entity;

                    //this player just hit the other player
                    //rule 1: causes minor damage to the colliding player and bounce upwards (don't completely disregard collision)
                    //rule 2: if already collided with (ie. beside) apply knockback to both players, reverse directions

                    //ignore if we just collided with this guy
                    if (X360Extensions.Find(_recentlyCollidedEntities, (EntityCollisionRec tuple) => { return tuple.Entity == other_player; }) != null)
                        return false;

                    // If the other player landed on this one, neither branch runs and nothing is
                    // recorded.
                    bool add_collidee = false;
                    if (EntityBouncedOn(col_entity, col_info.Normal))
                    {
                        other_player.OnHit(Constants.PlayerOnPlayerDamage, col_info, new GenericHitEffectEmitter(Position + col_info.Position), "player_damage");
                        DoBounce();
                        add_collidee = true;
                    }
                    else if (!other_player.EntityBouncedOn(this, col_info.Normal * -1.0f))
                    {
                        // With a normal X of 0.8 the sign is 1, so this player gets (-5, 3) and
                        // the other (5, 3), and both are stunned; a normal X of 0 gives only the
                        // vertical push.
                        var x_col_dir = System.Math.Sign(col_info.Normal.X);
                        ApplyKnockback(new Vector2(-x_col_dir * 5, 3));
                        other_player.ApplyKnockback(new Vector2(x_col_dir * 5, 3));

                        add_collidee = true;
                    }

                    //save off this guy so we don't collide with him again
                    if (add_collidee)
                    {
                        // Both sides record each other so neither handler re-processes the pair
                        // for 0.2 seconds.
                        _recentlyCollidedEntities.Add(new EntityCollisionRec(other_player, 0.2f));
                        other_player._recentlyCollidedEntities.Add(new EntityCollisionRec(this, 0.2f));
                    }

                    return false;
                }
                else if (col_entity is FallingHazard)
                {
                    //ignore physical collision with this entity, due a flag hit in the hit testing code.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires downward velocity, this player's Y at or above the other's Y plus half its
        /// NormalizedSize.X, and a normal Y of -0.25 or less; an entity at Y 1 with
        /// NormalizedSize.X 0.6 needs Y of 1.3 or more.
        /// </summary>
        private bool EntityBouncedOn(Entity entity, Vector2 collision_normal)
        {
            if (Physics.Velocity.Y < -0.001f &&
                  Physics.Position.Y >= (entity.Position.Y + (0.5f * entity.NormalizedSize.X)) &&
                  collision_normal.Y <= -0.25f)
            {
                return true;
            }
            return false;
        }

        private void DoBounce()
        {
            // The vertical velocity is replaced, not added; a held A gives the full jump speed,
            // otherwise 80 percent.
            if(JumpInputActive)
                Physics.Velocity = new Vector2(Physics.Velocity.X, Constants.PlayerJumpAccel);
            else
                Physics.Velocity = new Vector2(Physics.Velocity.X, Constants.PlayerJumpAccel * 0.8f);
        }

        private void ApplyKnockback(Vector2 knockback_dir)
        {
            _stunnedTimer.Start();
            Physics.ApplyLinearVelocity(knockback_dir, true);
        }

        /// <summary>
        /// The emitter and sound run before the death check, so a killing blow still shows its
        /// effect; a survivor gets stun plus a new recovery window.
        /// </summary>
        public void OnHit(int dmg, CollisionInfo col_info, ParticleEmitter hit_emitter, string hit_sound)
        {
            // Player is in recovery form!
            if (Recovering)
                return;

            TakeDamage(dmg);

            //Spawn a particle!
            if(hit_emitter != null)
                CurrentLevel.AddEmitter(hit_emitter);

            //Trigger sound!
            if(hit_sound != null && hit_sound.Length > 0)
                Globals.Sound.PlaySound(hit_sound);

            // A lethal hit leaves the death animation and its pop alone.
            if (Dead)
                return;

            //don't bounce if we're already bouncing somewhere else!
            _stunnedTimer.Start();
            _recoveryTimer.Start();

            // A hit from above (normal Y below -0.5) or while airborne gives no knockback.
            if (col_info.Normal.Y < -0.5f)
            {
                return;
            }
            else if(Math.Abs(Physics.Velocity.Y) > 0.001f)
            {
                return;
            }
            else if (col_info.Normal.X < 0)
            {
                // A normal of (-1, 0) gives knockback (4, 2); zero or positive X pushes the other
                // way.
                ApplyKnockback(new Vector2(4, 2));
            }
            else
            {
                ApplyKnockback(new Vector2(-4, 2));
            }
        }

        /// <summary>
        /// At 20 HP or more a hit can lower HP to 1 but never kill: 1000 HP taking 1500 leaves 1.
        /// Below 20, only a hit reaching zero changes HP, killing the player unless recovering.
        /// </summary>
        public void TakeDamage(int dmg)
        {
            // Can't damage onself when dead. Or double step back into level
            if (Dead)
                return;

            if (HP < 20)
            {
                if (Recovering)
                    return;

                if (HP - dmg <= 0)
                {
                    HP = 0;
                    OnDeath();
                }
            }
            else
            {
                HP = Math.Max(HP - dmg, 1);
            }
        }

        /// <summary>
        /// Dead is set first so later TakeDamage and OnHit calls return early; after this the body
        /// collides with nothing while taking an upward push of (0, 15).
        /// </summary>
        public void OnDeath()
        {
            //disable collision and trigger death animation, also disable player control!
            Dead = true;
            Physics.SetCollidesWith(ColFlags.cf_None);
            Physics.ApplyLinearVelocity(new Vector2(0, 15), true);
            Sprite.Texture = Animations[PlayerAnimation.pa_Death];

            _recoveryAnimation.Stop();

            //particle effect
            CurrentLevel.AddEmitter(new DeathEffectEmitter(this));

            //player died!
            CurrentLevel.OnPlayerDeath(this);
        }

        public void GainHealth()
        {
            // With 990 of 1000 HP and a gain of 50, HP becomes 1000.
            HP = System.Math.Min(HP + Common.HPGain.Value, MaxHP);
        }

        /// <summary>
        /// Falling also counts as jumping.
        /// </summary>
        public bool IsJumping { get { return ( Physics.Velocity.Y > 0.001f ) || ( Physics.Velocity.Y < -0.001f ); } }
        public void StartJump()
        {
            Physics.ApplyLinearVelocity(new Vector2(0, Constants.PlayerJumpAccel), true);
            Globals.Sound.PlaySound("jump", 0.1f, 0.0f);
        }
        public void OnBounced()
        {
            if (IsJumping)
                return;

            Physics.ApplyLinearVelocity(new Vector2(0, Constants.PlayerJumpAccel / 2), true);
        }

        /// <summary>
        /// Timers tick only while active; the sprite updates even without control so flashing, stun
        /// and death animations keep playing.
        /// </summary>
        public void Update(GameTime time)
        {
            if (Recovering)
            {
                _recoveryTimer.Update(time);
            }
            if(Stunned)
            {
                _stunnedTimer.Update(time);
            }

            _recentlyCollidedEntities.RemoveAll((EntityCollisionRec rec) =>
                {
                    return !rec.Update((float)time.ElapsedGameTime.TotalSeconds);
                }
            );

            if (PlayerControl)
            {
                UpdateMovement(time);
            }

            UpdateSprite(time); //it gets udpated either way
        }

        private void UpdateMovement(GameTime time)
        {
            // Apply movement, increasing acceleration per second
            var cur_speed = Physics.Velocity.X;

            // The speed magnitude grows by acceleration times frame time, is capped at
            // PlayerMaxSpeed, then takes MoveDir's sign, so reversing flips at once: -3 with
            // acceleration 20 and dt 0.05 becomes +4.
            if (MoveDir.LengthSquared() > 0)
            {
                var player_accel = Constants.PlayerAcceleration;
                if (IsJumping)
                    player_accel /= Constants.PlayerJumpMovementPenalty;

                var new_potential_speed = Math.Abs(cur_speed) + player_accel * (float)time.ElapsedGameTime.TotalSeconds;
                new_potential_speed = Math.Min(new_potential_speed, Constants.PlayerMaxSpeed);
                new_potential_speed *= MoveDir.X;
                Physics.Velocity = new Vector2(new_potential_speed, Physics.Velocity.Y);
            }
            else
            {
                // The magnitude shrinks but keeps its sign and floors at zero: 1.5 with
                // deceleration 40 and dt 0.05 becomes 0, not -0.5.
                var player_deaccel = Constants.PlayerDeacceleration;

                var sign = Math.Sign(cur_speed);
                var new_potential_speed = Math.Abs(cur_speed) - player_deaccel * (float)time.ElapsedGameTime.TotalSeconds;
                new_potential_speed = Math.Max(0, new_potential_speed);
                Physics.Velocity = new Vector2(sign * new_potential_speed, Physics.Velocity.Y);
            }
        }

        private void UpdateSprite(GameTime time)
        {
            // Without control, the stun or death texture set elsewhere stays. Flipped turns true
            // on rightward velocity, false on leftward, and holds at zero speed.
            if (PlayerControl)
            {
                if (IsJumping)
                {
                    Sprite.Texture = Animations[PlayerAnimation.pa_Jump];
                }
                else if (!Dead)
                {
                    if (Math.Abs(Physics.Velocity.X) > 0.01f)
                    {
                        Sprite.Texture = Animations[PlayerAnimation.pa_Run];
                    }
                    else
                    {
                        Sprite.Texture = Animations[PlayerAnimation.pa_Idle];
                    }
                }
                if (Sprite.Flipped && Physics.Velocity.X < 0)
                {
                    Sprite.Flipped = false;
                }
                else if (!Sprite.Flipped && Physics.Velocity.X > 0)
                {
                    Sprite.Flipped = true;
                }
            }

            _recoveryAnimation.Update(time);
            Sprite.Update(time);

            Sprite.Alpha = _recoveryAnimation.Value;
        }

        public void Draw(SpriteBatch batcher)
        {
            Sprite.Draw(batcher);
        }

        /// <summary>
        /// Always reads from the physics body; assignments are discarded.
        /// </summary>
        public override Vector2 Position { get { return Physics.Position; } set { } }
    }

    /// <summary>
    /// Common.PhysToPlayer maps a physical pad index to a player Index; events from pads mapped to
    /// other players are ignored.
    /// </summary>
    internal class PlayerInputComponent : InputComponent
    {
        Player _player;
        public PlayerInputComponent(Player player)
        {
            _player = player;
        }

        public override void onPressed(int idx, ButtonEventID btn)
        {
            if (!Common.PhysToPlayer.Keys.Contains(idx) || Common.PhysToPlayer[idx] != _player.Index)
                return;

            if(btn == ButtonEventID.btn_Start)
            {
                _player.CurrentLevel.Context.TogglePause();
            }

            if (_player.PlayerControl)
            {
                if (btn == ButtonEventID.btn_A)
                {
                    // JumpInputActive is set even mid-air so a later stomp gets the full bounce.
                    if (!_player.IsJumping)
                        _player.StartJump();
                    _player.JumpInputActive = true;
                }
            }
        }

        public override void onUpdate(GameTime gameTime)
        {
            //apply movement
            if (!_player.PlayerControl)
                return;

            // If several pads map to this player the last one enumerated wins; with none, MoveDir
            // keeps its last value.
            var phys_idx = -1;
            foreach (var p in Common.PhysToPlayer)
                if (p.Value == _player.Index)
                    phys_idx = p.Key;

            if (phys_idx == -1)
                return;

            // Left wins when both directions are held.
            if (_inputSystem.isButtonDown(phys_idx, ButtonEventID.btn_Left))
                _player.MoveDir = new Vector2(-1, 0);
            else if (_inputSystem.isButtonDown(phys_idx, ButtonEventID.btn_Right))
                _player.MoveDir = new Vector2(1, 0);
            else
                _player.MoveDir = Vector2.Zero;
        }

        public override void onReleased(int idx, ButtonEventID btn)
        {
            if (!Common.PhysToPlayer.Keys.Contains(idx) || Common.PhysToPlayer[idx] != _player.Index)
                return;

            if (btn == ButtonEventID.btn_A)
            {
                _player.JumpInputActive = false;
            }
        }
    }
}
