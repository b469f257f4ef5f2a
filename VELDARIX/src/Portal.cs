/*
 * A monster touching an exit portal's thin sensor is removed from the level, and the portal can
 * replay its one-shot animation. Trigger wraps a sensor rectangle and forwards every collision to
 * the callback it was given.
 */
namespace VELDARIX
{
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

    public class Trigger
    {
        public Trigger(Vector2 pos, float width, float height, OnEntityCollision cb)
        {
            // The sensor body has zero friction, and its handler only forwards to the callback and
            // always returns true.
            _physics = Globals.Physics.createRectangleComponent(width, height, new Vector2(pos.X, pos.Y), 0, false);
            _physics.IsSensor = true;
            _physics.AddCollisionHandler(OnCollision);
            _callback = cb;
        }

        public bool OnCollision(CollisionInfo col_info)
        {
            _callback(col_info);

            return true;
        }

        private PhysicsComponent _physics;
        private OnEntityCollision _callback;
    }

    public class ExitPortal : Entity
    {
        public ExitPortal(Level lvl, Sprite sprite, Vector2 pos, bool animate)
        {
            Sprite = sprite;
            Sprite.Entity = this;
            Sprite.Looping = false;
            Sprite.Texture.Stop();
            _level = lvl;
            _animate = animate;

            Position = pos;

            // The trigger is 0.1 wide and 1.0 tall and is placed at the portal's position.
            _trigger = new Trigger(pos, 0.1f, 1.0f, onEntityEnter);
        }

        public Sprite Sprite { get; private set; }
        
        public override Vector2 Position { get; set; }

        public bool onEntityEnter(CollisionInfo info)
        {
            // Only an entity whose exact type is Monster is removed; other entities pass with no
            // effect.
            if (info.Collider.Entity.GetType() == typeof(Monster))
            {
                var monster = (Monster) info.Collider.Entity;
                _level.RemoveMonster(monster);

                if (_animate)
                {
                    Sprite.Texture.Reset();
                    Sprite.Texture.Play();
                }
            }

            return true;
        }

        public void Update(GameTime time)
        {
            Sprite.Update(time);
        }

        private bool _animate;
        private Trigger _trigger;
        private Level _level;
    }
}
