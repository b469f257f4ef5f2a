// Small replacement standing in for the Farseer Physics Engine (written from the callers in Engine/Physics.cs):
// the debug renderer draws the outline of every fixture as lines.
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerPhysics
{
    [Flags]
    public enum DebugViewFlags
    {
        Shape = 1,
        DebugPanel = 32,
    }
}

namespace FarseerPhysics.DebugViews
{
    /// <summary>Only the Shape flag draws anything; the others are stored.</summary>
    public class DebugViewXNA
    {
        readonly World _world;
        GraphicsDevice _device;
        BasicEffect _effect;

        public DebugViewFlags Flags { get; set; }

        public DebugViewXNA(World world)
        {
            _world = world;
            Flags = DebugViewFlags.Shape;
        }

        public void AppendFlags(DebugViewFlags flags)
        {
            Flags |= flags;
        }

        /// <summary>
        /// The content manager is ignored here; Farseer's DebugViewXNA loads the font for its debug
        /// panel from it.
        /// </summary>
        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            _device = device;
            _effect = new BasicEffect(device) { VertexColorEnabled = true };
        }

        public void RenderDebugData(ref Matrix projection, ref Matrix view)
        {
            if (_effect == null || (Flags & DebugViewFlags.Shape) == 0)
                return;

            // Farseer's debug view also fills each shape with a translucent colour; this stub
            // draws only the outlines.
            var lines = new List<VertexPositionColor>();
            foreach (var body in _world.BodyList)
                foreach (var f in body.FixtureList)
                {
                    Color color = f.IsSensor ? Color.Yellow
                        : body.BodyType == BodyType.Dynamic ? Color.LightGreen
                        : body.BodyType == BodyType.Kinematic ? Color.LightBlue : Color.Gray;
                    Vector2 c = f.WorldCenter, h = f.Shape.HalfSize;
                    var corners = new[] { new Vector3(c.X - h.X, c.Y - h.Y, 0f), new Vector3(c.X + h.X, c.Y - h.Y, 0f),
                                          new Vector3(c.X + h.X, c.Y + h.Y, 0f), new Vector3(c.X - h.X, c.Y + h.Y, 0f) };
                    for (int i = 0; i < 4; i++)
                    {
                        lines.Add(new VertexPositionColor(corners[i], color));
                        lines.Add(new VertexPositionColor(corners[(i + 1) % 4], color));
                    }
                }
            if (lines.Count == 0)
                return;

            _effect.Projection = projection;
            _effect.View = view;
            _effect.World = Matrix.Identity;
            var vertices = lines.ToArray();
            foreach (var pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _device.DrawUserPrimitives(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
            }
        }
    }
}
