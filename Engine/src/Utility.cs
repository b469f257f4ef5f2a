/*
 * Small helpers for invariant-culture number parsing, world-to-pixel conversion and listing an
 * enum's values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public static class Utility
    {
        public static float ConvertDouble(string str)
        {
            // "1.5" parses the same under any locale; a malformed string throws FormatException.
            decimal dec = decimal.Parse(str, CultureInfo.InvariantCulture);
            return (float)decimal.ToDouble(dec);
        }

        public static Vector2 WorldToPixelUnits(Vector2 world, Viewport viewport)
        {
            Vector2 ret = new Vector2(world.X, world.Y);

            ret.X *= Globals.PhysicsToPixelRatio;
            // World y grows upward and pixel y grows downward: with ratio 10 and height 600, world
            // (2, 3) becomes pixel (20, 570).
            ret.Y = -(ret.Y * Globals.PhysicsToPixelRatio) + viewport.Height;

            return ret;
        }

        public static List<Enum> GetValues(Enum enumeration)
        {
            List<Enum> values = new List<Enum>();

            // An enum type's public static fields are exactly its members, so any value of the
            // enum yields the whole list.
            foreach (FieldInfo fi in enumeration.GetType().GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                values.Add((Enum)fi.GetValue(enumeration));
            }
            return values;
        }
    }
}
