/*
 * Draws a single texture or an animation frame centred at a world position, converted to pixels by
 * Utility.WorldToPixelUnits. The position comes from an attached Entity, or is the origin when
 * none is set, unless Draw is given one. Update must be called each frame for the animation to
 * advance.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public class Sprite
    {
        private Entity _entity;
        public Entity Entity { set { _entity = value; } }

        public bool Flipped { get; set; }
        public Color Color { get; set; }
        public float Alpha { get; set; }
        public SpriteTexture Texture { get; set; }
        public bool Looping { get { return Texture.IsLooping; } set { Texture.IsLooping = value; } }

        /// <summary>
        /// The copy gets its own SpriteTexture starting at frame 0. The entity is not copied, so
        /// Position is zero until Entity is set.
        /// </summary>
        public Sprite(Sprite other)
        {
            Alpha = other.Alpha;
            Flipped = other.Flipped;
            Texture = new SpriteTexture(other.Texture);
            Looping = other.Looping;
            Color = other.Color;
        }

        public Sprite(SpriteTexture tex)
        {
            Texture = tex;
            Color = Color.White;
            Alpha = 1.0f;
        }

        public Sprite(String sprite_name)
        {
            // Builds a non-animated texture covering the whole image.
            Texture = new SpriteTexture(Globals.Content.Load<Texture2D>(sprite_name), null);
            Color = Color.White;
            Alpha = 1.0f;
        }

        public Vector2 Position { get { if (_entity != null) return _entity.Position; else return Vector2.Zero; } }

        public void Update(GameTime gameTime)
        {
            Texture.Update(gameTime);
        }

        public void Draw(SpriteBatch batcher, Vector2? pos = null, float? rot = null)
        {
            Texture2D tex = Texture.GetTexture();
            Rectangle rect = Texture.GetSourceRect();

            Vector2 vpos = pos != null ? (Vector2)pos : this.Position;
            float rpos = rot != null ? (float) rot : 0;

            // The origin at the rectangle's centre makes the position the sprite's centre and its
            // rotation pivot. Color * Alpha scales all four channels, so white at Alpha 0.5 halves
            // each one.
            batcher.Draw(tex, Utility.WorldToPixelUnits(vpos, batcher.GraphicsDevice.Viewport),
                rect, Color * Alpha, rpos,
                new Vector2(rect.Width / 2.0f, rect.Height / 2.0f), 1.0f,
                Flipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.0f);
        }
    }
}
