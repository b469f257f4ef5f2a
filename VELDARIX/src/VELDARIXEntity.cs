using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Engine;

namespace VELDARIX
{
    /// <summary>
    /// Game entity whose position is the physics body's position, so moving one moves the other.
    /// </summary>
    public abstract class VELDARIXEntity : Entity
    {
        public Sprite Sprite { get; protected set; }
        public PhysicsComponent Physics { get; protected set; }
        override public Vector2 Position { get { return Physics.Position; } set { Physics.Position = value; } }

        /// <summary>
        /// Any vertical speed over 0.001 counts as falling, so rising also counts.
        /// </summary>
        public bool IsFalling { get { return System.Math.Abs(Physics.Velocity.Y) > 0.001f; } }

        private List<Entity> _currentCollisionSet = new List<Entity>();
        public List<Entity> CurrentCollisions { get { return _currentCollisionSet; } }

        /// <summary>
        /// called every frame to update the entity
        /// </summary>
        /// <param name="time"></param>
        public abstract override void Update(GameTime time);

        /// <summary>
        /// called every frame after updates to render the entity
        /// </summary>
        /// <param name="batcher"></param>
        public abstract override void Draw(SpriteBatch batcher);

        /// <summary>
        /// Overrides must call this or the physics body stays in the world after the entity is
        /// gone.
        /// </summary>
        public virtual void OnRemove()
        {
            Globals.Physics.RemoveComponent(Physics);
        }

        // true if the entity is far enough off the level that we can remove it
        public bool OffScreen
        {
            get
            {
                // Once below y = -10 the entity is treated as out of the level; there is no check
                // on X or upward.
                if (Position.Y < -10.0f)
                    return true;
                return false;
            }
        }

        protected Level Level { get; set; }

        
    }
}
