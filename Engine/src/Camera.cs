/*
 * Holds a 2D view's position, rotation and zoom, and combines them into one matrix that is rebuilt
 * on each read of TransformMatrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public class Camera
    {
        public Camera()
        {
            Position = Vector2.Zero;
            // Zoom starts at 1, so the fresh camera's matrix is the identity.
            Zoom = 1.0f;
        }

        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public float Zoom { get; set; }

        public Matrix TransformMatrix
        {
            get
            {
                // XNA multiplies row vectors from the left, so a point is rotated, then scaled,
                // then moved: Zoom 2 and Position (10,0) send (1,0) to (12,0).
                return Matrix.CreateRotationZ(Rotation) *
                       Matrix.CreateScale(Zoom) *
                       Matrix.CreateTranslation(Position.X, Position.Y, 0.0f);
            }
        }
    }
}
