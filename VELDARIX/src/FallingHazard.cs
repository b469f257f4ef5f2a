/*
 * Builds and runs hazards that drop from the top of a level. An EntityFactory keeps the textures,
 * speed and power shared by everything it makes, and FallingHazardFactory turns these into a new
 * FallingHazard bound to a Level on each Create call. Each hazard owns a live sprite, a death
 * sprite and a physics rectangle sized from its texture. Touching a Player while alive deals Power
 * damage and swaps the hazard to its death sprite. Each frame Update removes it once off screen,
 * caps its fall speed and turns the sprite to face its motion.
 */
using System;
using SpriteSheetRuntime;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace VELDARIX
{
    public abstract class EntityFactory<T> : IEntityFactory<T>
    {
        protected SpriteTexture _spawnTex;
        protected SpriteTexture _deathTex;

        protected float _speed;
        protected int _power;
        #region IEntityFactory Implementation

        public abstract T Create(Level level);

        public Rectangle GetMonsterBounds()
        {
            // The spawn texture's source rectangle, in pixels, stands for the size of every entity
            // this factory creates.
            return _spawnTex.GetSourceRect();
        }
        #endregion
    }

    public class FallingHazardFactory : EntityFactory<FallingHazard>
    {
        public FallingHazardFactory(
            SpriteTexture spawn,
            SpriteTexture death,
            float speed,
            int power)
        {
            _spawnTex = spawn;
            _deathTex = death;
            _speed = speed;
            _power = power;
        }

        public override FallingHazard Create(Level level)
        {
            // The factory's speed becomes the hazard's MaxSpeed, a cap on fall speed rather than a
            // starting velocity.
            return new FallingHazard(_spawnTex, _deathTex,
                _speed, _power, level);
        }
    }

    /// <summary>
    /// A class that represents a falling hazard: 
    /// a regulation bullet, a lightning bolt,
    /// golf ball, etc.
    /// </summary>
    public class FallingHazard : VELDARIXEntity
    {
        // sprite for after the hazard has hit the ground
        public Sprite DeathSprite
        {
            get;
            private set;
        }

        // flag for whether the hazard is still falling or dead
        public bool Alive
        {
            get;
            private set;
        }

        // how much damage this hazard deals (one kill=maxHp)
        public int Power
        {
            get;
            private set;
        }

        // maximum fall speed
        public float MaxSpeed
        {
            get;
            private set;
        }

        // the current rotation of the hazard
        private float Rotation
        {
            get;
            set;
        }

        public FallingHazard(SpriteTexture tex, SpriteTexture death_tex, 
            float max_speed, int power, Level level)
        {
            this.Sprite = new Sprite(tex);
            this.DeathSprite = new Sprite(death_tex);
            this.Level = level;

            Sprite.Entity = this;
            DeathSprite.Entity = this;

            this.Dimensions = Sprite.Texture.GetSourceRect();
            this.Power = power;

            Rectangle src_rect = Sprite.Texture.GetSourceRect();
            // Texture pixels are divided by PixelsPerMeter so the collision box matches the drawn
            // size in physics units.
            Physics = Globals.Physics.createRectangleComponent(
                    src_rect.Width / Engine.Constants.PixelsPerMeter,
                    src_rect.Height / Engine.Constants.PixelsPerMeter,
                    new Vector2(0, 0), 0.1f, true);
            Physics.Groups = ColFlags.cf_Monsters;
            Physics.Entity = this;
            Physics.AddCollisionHandler(OnCollision);

            Alive = true;
            MaxSpeed = max_speed;
        }

        // When one of the players collides with us in an activating
        // way (i.e. where we're not hidden.)
        private void Trigger()
        {
            // Clearing Alive makes OnCollision ignore any later contact, so each hazard damages at
            // most one player, once.
            this.Alive = false;
            this.Sprite = DeathSprite;
            this.Physics.SetCollidesWith(0);
        }


        private bool OnCollision(CollisionInfo col_info)
        {
            Entity other = col_info.Collider.Entity;

            // Contacts with bodies that carry no entity, and any contact after the hazard has
            // fired, are ignored.
            if (other == null || !this.Alive)
            {
                return false;
            }

            if (other is Player)
            {
                Player player = (Player)other;
                player.OnHit(Power, col_info, null, "lightning_damage");
                this.Trigger();
            }

            return false;
        }

        public override void Update(GameTime time)
        {
            if (OffScreen)
            {
                Level.RemoveMonster(this);
            }

            // maximum speed in consideration
            if (Math.Abs(Physics.Velocity.Y) > this.MaxSpeed)
            {
                Vector2 vel = Physics.Velocity;
                // The result is always negative, downward like Constants.Gravity: a Y velocity of
                // -8 or +8 with MaxSpeed 5 becomes -5.
                vel.Y = -MaxSpeed;
                Physics.Velocity = vel;
            }

            // account for natural rotation of sprite
            this.Rotation = (float)(Math.Acos(Vector2.Normalize(Physics.Velocity).X) - Math.PI / 2);
            Sprite.Update(time);
        }

        public override void Draw(SpriteBatch batcher)
        {
            Sprite.Draw(batcher, null, Rotation);
        }
    }
}
