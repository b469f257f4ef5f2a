/*
 * Holds two global string-keyed lookup tables, one of textures and one of sprite sheets. Both
 * fields stay null until something assigns them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace Engine
{
    /// <summary>
    /// Static class holding common engine resources
    /// </summary>
    public static class Resources
    {
        #region Engine Textures
        public static Dictionary<string, Texture2D> Textures;
        #endregion

        #region Entity Textures
        public static Dictionary<string, SpriteSheet> SpriteSheets;
        #endregion
    }

}
