// Small replacement standing in for the Farseer Physics Engine (written from the callers in Engine/Physics.cs):
// the contact manifold and the one shape used here, an axis-aligned box (bodies never rotate).
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    /// <summary>
    /// LocalNormal is the unit axis pointing from the contact's first fixture's body to the second's;
    /// LocalPoint is the middle of the first fixture's touching face, relative to its body's position.
    /// </summary>
    public struct Manifold
    {
        public Vector2 LocalNormal;
        public Vector2 LocalPoint;
    }
}

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>An axis-aligned box given by its centre (relative to the body) and half size.</summary>
    public class BoxShape
    {
        public Vector2 Center { get; private set; }
        public Vector2 HalfSize { get; private set; }
        public float Area { get { return 4f * HalfSize.X * HalfSize.Y; } }

        public BoxShape(Vector2 center, Vector2 halfSize)
        {
            Center = center;
            HalfSize = halfSize;
        }
    }
}
