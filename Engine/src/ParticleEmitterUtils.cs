/*
 * Random helpers for emitters, all drawing from one shared static Random.
 */
using System;
using Microsoft.Xna.Framework;

namespace Engine
{
    public class ParticleEmitterUtils
    {
        public static System.Random Random = new Random();

        public static Vector2 RandomVec2()
        {
            // Random size and direction
            float dir0 = RandomFloat() > 0.5 ? 1 : -1;
            float dir1 = RandomFloat() > 0.5 ? 1 : -1;

            // Each component lies in (-1, 1) with an independent sign, so vectors fill a square
            // rather than a unit circle.
            return new Vector2(RandomFloat() * dir0, RandomFloat() * dir1);
        }

        public static float RandomFloat()
        {
            return (float)Random.NextDouble();
        }
    }
}
