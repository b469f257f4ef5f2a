/*
 * Base class for monster states. Every hook does nothing by default, and OnCollision returns
 * false. Each instance builds its own 0-to-PI flip animation and a bounce velocity of (0, 8),
 * which subclasses apply when bounced.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Engine;

namespace VELDARIX
{
    public abstract class MonsterBehavior
    {
        protected MonsterBehavior()
        {
            List<PointKey> keys = new List<PointKey>();
            keys.Add(new PointKey(0, 0, 0, 0));
            keys.Add(new PointKey(0, 0, 0.4f, (float)System.Math.PI));
            _bounceAnim = new OffsetLERPAnimation(keys, Vector2.Zero);
        }

        public virtual void OnEnter() { }

        public virtual void OnExit() { }

        public virtual void Update(Microsoft.Xna.Framework.GameTime game_time) { }

        public virtual bool OnCollision(CollisionInfo col_info) { return false; }

        public virtual void OnCollisionEnd(CollisionInfo col_info) { }

        public virtual void OnBounced() { }

        protected IPointAnimation _bounceAnim;

        protected Vector2 _bounceVelocity = new Vector2(0,8);
    }
}
