/*
 * Base for objects with a settable position, a pixel rectangle and per-frame update and draw hooks
 * that do nothing unless overridden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public abstract class Entity
    {
        public abstract Vector2 Position { get; set; }
        /// <summary>
        /// Only subclasses set this; NormalizedSize multiplies its width and height by
        /// Globals.toMeterRatio.
        /// </summary>
        public Rectangle Dimensions { get; protected set; }

        public virtual void Update(GameTime time) { }
        public virtual void Draw(SpriteBatch batcher) { }

        // Sizes in normalized units
        public Vector2 NormalizedSize { get { return new Vector2(Dimensions.Width * Globals.toMeterRatio, Dimensions.Height * Globals.toMeterRatio); } }
    }
}
