/*
 * Walking enemy driven by a small state machine of two behaviours, Patrol and Helpless, each
 * holding a reference back to its monster. The physics collision and collision-end handlers,
 * Update and OnBounced all forward to the current behaviour, and behaviours switch each other
 * through SetState by class name. Patrol walks at Speed in Direction, turns around after bumping
 * other monsters, and damages players it touches. A bounce moves the monster into Helpless, where
 * a player touch kills it and a timer leads through wobble and get-up animations back to Patrol.
 * Draw uses the current point animation's angle as the sprite rotation.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Engine;

namespace VELDARIX
{
    public class Monster : VELDARIXEntity
    {
        public Sprite DeathSprite { get; internal set; }

        private int _direction;
        /// <summary>
        /// Setting Direction also flips the sprite when the value is 1. The field starts at 0, so
        /// Patrol gives a horizontal velocity of 0 until Direction is set to 1 or -1.
        /// </summary>
        public int Direction { get { return _direction; } internal set { _direction = value; Sprite.Flipped = _direction==1; } }

        public bool Alive { get; internal set; }
        public bool Stunned { get; internal set; }

        public int Power { get; internal set; }

        private float _initialSpeed;
        /// <summary>
        /// Recomputed on every read as the constructor's speed plus the level's current increase,
        /// so a rise in the increase also speeds up monsters already walking.
        /// </summary>
        public float Speed
        {
            get
            {
                return _initialSpeed + Level.GetMonsterSpeedIncrease();
            }
            internal set { _initialSpeed = value; }
        }

        /// <summary>
        /// Holds one instance of each behaviour; SetState and the constructor look them up by class
        /// name.
        /// </summary>
        private List<MonsterBehavior> _states = new List<MonsterBehavior>();
        private MonsterBehavior _curState;

        /// <summary>
        /// Advanced by Update and read by Draw for rotation; when null, the sprite is drawn with
        /// rotation 0.
        /// </summary>
        public IPointAnimation CurAnim { get; set; }

        public class Patrol : MonsterBehavior
        {
            public Patrol(Monster mon)
            {
                _this = mon;
            }

            /// <summary>
            /// Entities already touching the monster on entry are ignored until their contact ends.
            /// This keeps a monster that recovers while overlapping another from turning around at
            /// once.
            /// </summary>
            public override void OnEnter()
            {
                base.OnEnter();
                ignoredCollisions.Clear();
                foreach (PhysicsComponent p in _this.Physics.ContactList)
                {
                    ignoredCollisions.Add(p.Entity);
                }
            }

            /// <summary>
            /// Pushes the monster by _bounceVelocity, starts the flip animation, and hands over to
            /// Helpless, whose OnEnter starts the stun timer.
            /// </summary>
            public override void OnBounced()
            {
                _this.Physics.ApplyLinearVelocity(_bounceVelocity);
                _this.CurAnim = _bounceAnim;
                _this.CurAnim.Start();
                _this.SetState("Helpless");
            }

            public override void Update(Microsoft.Xna.Framework.GameTime game_time)
            {
                if (_this.Alive)
                {
                    // Only X is overwritten, so the vertical velocity from gravity or bounces is
                    // kept.
                    Vector2 v = _this.Physics.Velocity;
                    v.X = _this.Direction * _this.Speed;
                    _this.Physics.Velocity = v;
                    _this.Sprite.Update(game_time);
                    // A monster bump is acted on only after the 0.5 s cooldown has run out. The
                    // flag is cleared every frame, so a bump during the cooldown is dropped rather
                    // than queued. The timer starts at 0, so the first bump turns the monster
                    // immediately.
                    _fTurnaroundCooldownTimer -= (float)game_time.ElapsedGameTime.TotalSeconds;
                    if (_fTurnaroundCooldownTimer < 0.0f && _bJustHitMonster)
                    {
                        _this.Direction = -_this.Direction;
                        _fTurnaroundCooldownTimer = _fTurnaroundCooldownTime;
                    }
                    _bJustHitMonster = false;
                }
            }

            public override bool OnCollision(CollisionInfo col_info)
            {
                Entity collidee = col_info.Collider.Entity;
                if (collidee != null)
                {
                    // The exact-type test means only Monster itself is treated as a monster here,
                    // not types derived from it.
                    if (collidee.GetType() == typeof(Monster))
                    {
                        Monster collidee_monster = (Monster)collidee;
                        // this monster will ignore collisions against this other monster if
                        // either is falling or the other one is stunned
                        if (!ignoredCollisions.Contains(collidee_monster))
                        {
                            // The decision is made once per contact: the other monster stays
                            // ignored until OnCollisionEnd, even if it lands or recovers in the
                            // meantime.
                            if (_this.IsFalling || collidee_monster.IsFalling || collidee_monster.Stunned)
                            {
                                ignoredCollisions.Add(collidee_monster);
                            }
                        }
                        // turn around when you bump into a monster that isn't ignored
                        if (!ignoredCollisions.Contains(collidee_monster))
                        {
                            _bJustHitMonster = true;
                        }
                    }
                    else
                        if (collidee.GetType().BaseType == typeof(Player))
                        {
                            // The BaseType test above matches only types that derive directly from
                            // Player, not Player itself.
                            Player player = (Player)collidee;
                            // For example, Normal.Y = 0 deals damage, while Normal.Y = -0.9 does
                            // not.
                            if (col_info.Normal.Y > -0.5f) // only hit the player if the collision was mostly horizontal
                                player.OnHit(_this.Power, col_info, new GenericHitEffectEmitter(collidee.Position + col_info.Position), "player_damage");
                        }
                    // Every collision with an entity returns false, and a collider with no entity
                    // returns true.
                    return false;
                }
                return true;
            }

            public override void OnCollisionEnd(CollisionInfo col_info)
            {
                base.OnCollisionEnd(col_info);

                // this monster is no longer ignoring collisions with this other monster
                Entity ent = col_info.Collider.Entity;
                // Removes any entity, not only monsters; removing one that is not in the list has
                // no effect.
                if(ent != null)
                    ignoredCollisions.Remove(ent);
            }

            private float _fTurnaroundCooldownTimer;

            /// <summary>
            /// Entities this monster passes without turning around. The list is filled on OnEnter
            /// and on contacts with falling or stunned monsters.
            /// </summary>
            private List<Entity> ignoredCollisions = new List<Entity>();

            private float _fTurnaroundCooldownTime = 0.5f;

            private Monster _this;

            private bool _bJustHitMonster = false;
        }

        public class Helpless : MonsterBehavior
        {
            public Helpless(Monster monster)
            {
                _this = monster;
                List<PointKey> keys = new List<PointKey>();
                // The get-up animation rotates from PI back to 0, undoing the 0-to-PI flip that
                // the bounce animation leaves the monster in.
                keys.Add(new PointKey(0, 0, 0, (float)Math.PI));
                keys.Add(new PointKey(0, 0, 0.4f, (float)Math.PI*0.0f));
                keys.Add(new PointKey(0, 0, 0.2f, (float)Math.PI * 0.0f));
                getUpAnimation = new OffsetLERPAnimation(keys, Vector2.Zero);

                // 2π/24 is 15 degrees, so the ready wobble swings 15 degrees either side of the
                // flipped angle PI.
                double rotation = Math.PI*2 / 24;

                keys.Clear();
                keys.Add(new PointKey(0, 0, 0, (float)Math.PI));
                keys.Add(new PointKey(0, 0, 0.05f, (float)(Math.PI+rotation)));
                keys.Add(new PointKey(0, 0, 0.1f, (float)(Math.PI-rotation)));
                keys.Add(new PointKey(0, 0, 0.05f, (float)Math.PI));
                readyAnimation = new OffsetLERPAnimation(keys, Vector2.Zero, true);
            }

            public override void OnEnter()
            {
                base.OnEnter();
                // Setting Stunned makes patrolling monsters that touch this one add it to their
                // ignore list.
                _helplessTimer = Common.MonsterHelplessTime.Value;
                _this.Stunned = true;
            }

            public override void OnExit()
            {
                _this.Stunned = false;
                base.OnExit();
            }

            /// <summary>
            /// Any player touch while the monster is helpless kills it; all entity collisions
            /// return false, and collisions without an entity return true.
            /// </summary>
            public override bool OnCollision(CollisionInfo col_info)
            {
                Entity collidee = col_info.Collider.Entity;
                if (collidee != null)
                {
                    if (collidee.GetType().BaseType == typeof(Player))
                    {
                        _this.OnDeath(collidee);
                    }
                    return false;
                }
                return true;
            }

            public override void Update(GameTime game_time)
            {
                if (_this.Alive)
                {
                    // Example with MonsterHelplessTime 3: for the first 2 s only the bounce flip
                    // plays. When less than 1 s remains, the wobble starts. At 0, the wobble is
                    // replaced by the get-up animation, and once that stops playing the monster
                    // returns to Patrol.
                    _helplessTimer -= (float)game_time.ElapsedGameTime.TotalSeconds;
                    if (_helplessTimer <= 0)
                    {
                        if (readyAnimation.IsPlaying)
                        {
                            _this.CurAnim.Stop();
                            _this.CurAnim = getUpAnimation;
                            _this.CurAnim.Start(); 
                        }
                        else
                            if (!getUpAnimation.IsPlaying)
                            {
                                // Also reached as soon as the timer hits 0 if neither animation is
                                // playing, for example after a bounce stopped the wobble.
                                _this.SetState("Patrol");
                            }
                    }
                    else
                        if (_helplessTimer < 1.0f)
                        {
                            if (!readyAnimation.IsPlaying)
                            {
                                _this.CurAnim = readyAnimation;
                                _this.CurAnim.Start(); 
                            }                       
                        }
                }
            }

            public override void OnBounced()
            {
                _this.Physics.ApplyLinearVelocity(_bounceVelocity);
                // A second bounce while helpless restarts the full timer. A running wobble is only
                // stopped, and Update starts it again in the last second. A running get-up is
                // replaced by the flip animation.
                _helplessTimer = Common.MonsterHelplessTime.Value;
                if (readyAnimation.IsPlaying)
                {
                    readyAnimation.Stop();
                }
                else
                if (getUpAnimation.IsPlaying)
                {
                    getUpAnimation.Stop();
                    _this.CurAnim = _bounceAnim;
                    _this.CurAnim.Start();
                }
            }

            private float _helplessTimer;

            private Monster _this;

            private IPointAnimation readyAnimation;
            private IPointAnimation getUpAnimation;

            
        }

        /// <summary>
        /// The monster starts in Patrol without calling Patrol's OnEnter, so the ignore list begins
        /// empty.
        /// </summary>
        public Monster(SpriteTexture tex, SpriteTexture death_tex, float speed, int power, Level level)
        {
            Level = level; 

            Sprite = new Sprite(tex);
            DeathSprite = new Sprite(death_tex);
            Sprite.Entity = this;
            DeathSprite.Entity = this;
            Dimensions = Sprite.Texture.GetSourceRect();

            Speed = speed;

            Power = power;

            Rectangle r = Sprite.Texture.GetSourceRect();
            // The physics body uses the sprite's source rectangle, converted from pixels by
            // PixelsPerMeter, with friction 0.1.
            Physics = Globals.Physics.createRectangleComponent(r.Width / Engine.Constants.PixelsPerMeter, r.Height / Engine.Constants.PixelsPerMeter, new Vector2(0.0f, 0.0f), 0.1f, true);
            Physics.Groups = ColFlags.cf_Monsters;
            Physics.Entity = this;
            // Both handlers forward to whichever behaviour is current, so the collision response
            // changes with SetState.
            Physics.AddCollisionHandler(OnCollision);
            Physics.AddCollisionEndHandler(OnCollisionEnd);

            Alive = true;

            _states.Add(new Patrol(this));
            _states.Add(new Helpless(this));

            _curState = _states.Find(x => x.GetType().Name == "Patrol");
        }

        public void SetState(string new_state)
        {
            // An unknown name leaves the current state unchanged. Otherwise, OnExit runs on the
            // old state before OnEnter runs on the new one.
            MonsterBehavior nextState = _states.Find(x => x.GetType().Name == new_state);
            if (nextState == null)
                return;
            _curState.OnExit();
            _curState = nextState;
            _curState.OnEnter();
        }

        public void OnDeath(Entity killer)
        {
            Sprite = DeathSprite;
            // With Alive false, the Update of both behaviours does nothing, and a collides-with
            // mask of 0 is set on the physics body.
            Alive = false;
            Physics.SetCollidesWith(0);
            // The effects are placed half the normalized height off the physics position;
            // OnBounced uses the same offset.
            Vector2 base_pos = new Vector2(Position.X, Position.Y - NormalizedSize.Y / 2);
            ((Player)killer).GainHealth();
            Level.AddEmitter(new HealthEffectEmitter(base_pos, killer));
            Level.AddEmitter(new MonsterDeathEffectEmitter(base_pos));
        }

        public void OnBounced()
        {
            // The current behaviour reacts first, and then a hit effect is emitted at the offset
            // point.
            _curState.OnBounced();
            Vector2 base_pos = new Vector2(Position.X, Position.Y - NormalizedSize.Y / 2);
            Level.AddEmitter(new GenericHitEffectEmitter(base_pos));
        }

        private bool OnCollision(CollisionInfo col_info)
        {
            return _curState.OnCollision(col_info);
        }

        private void OnCollisionEnd(CollisionInfo col_info)
        {
            _curState.OnCollisionEnd(col_info);
        }

        // update the current behaviour and animation, remove the monster once it has left the level
        public override void Update(GameTime game_time)
        {
            _curState.Update(game_time);
            if (CurAnim != null)
                CurAnim.Update(game_time);
            // OffScreen is true once Position.Y drops below -10, and the monster then asks the
            // level to remove it.
            if (OffScreen)
            {
                Level.RemoveMonster(this);
            }
        }

        // draw the monster
        public override void Draw(SpriteBatch batcher)
        {
            float rotation = CurAnim != null ? CurAnim.Angle : 0.0f;
            Sprite.Draw(batcher, null, rotation);
        }
    }
}
