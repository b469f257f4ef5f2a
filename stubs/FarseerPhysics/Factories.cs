// Small replacement standing in for the Farseer Physics Engine (written from the callers in Engine/Physics.cs):
// factories building bodies out of boxes. Bodies start Static; rounded shapes become their bounding boxes.
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateRectangle(World world, float width, float height, float density)
        {
            return CreateRectangle(world, width, height, density, Vector2.Zero);
        }

        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position)
        {
            var body = new Body(world) { Position = position };
            AddBox(body, Vector2.Zero, width, height, density);
            return body;
        }

        /// <summary>Fixtures: [0] the middle, [1] the top end, [2] the bottom end (height excludes the ends).</summary>
        public static Body CreateCapsule(World world, float height, float radius, float density)
        {
            var body = new Body(world);
            AddBox(body, Vector2.Zero, 2f * radius, height, density);
            AddBox(body, new Vector2(0f, height / 2f), 2f * radius, 2f * radius, density);
            AddBox(body, new Vector2(0f, -height / 2f), 2f * radius, 2f * radius, density);
            return body;
        }

        public static Body CreateRoundedRectangle(World world, float width, float height, float xRadius, float yRadius,
                                                  int segments, float density, Vector2 position)
        {
            return CreateRectangle(world, width, height, density, position);
        }

        static void AddBox(Body body, Vector2 center, float width, float height, float density)
        {
            new Fixture(body, new BoxShape(center, new Vector2(width / 2f, height / 2f)), density);
        }
    }

    public static class FixtureFactory
    {
        /// <summary>The edge is a thin massless box around the segment (points relative to the body).</summary>
        public static Fixture AttachEdge(Vector2 start, Vector2 end, Body body)
        {
            var half = new Vector2(Math.Max(Math.Abs(end.X - start.X) / 2f, 0.01f),
                                   Math.Max(Math.Abs(end.Y - start.Y) / 2f, 0.01f));
            return new Fixture(body, new BoxShape((start + end) / 2f, half), 0f);
        }
    }
}
