// Small replacement for the runtime half of XNA's sprite-sheet sample, written from the game's callers:
// one packed texture, a source rectangle per named frame, and the length of the whole animation.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    public class SpriteSheet
    {
        readonly Rectangle[] _rects;
        readonly Dictionary<string, int> _indices = new Dictionary<string, int>();

        internal SpriteSheet(Texture2D texture, float time, string[] names, Rectangle[] rects)
        {
            Texture = texture;
            this.time = time;
            _rects = rects;
            for (int i = 0; i < names.Length; i++)
                _indices[names[i]] = i;
        }

        /// <summary>The texture holding every frame.</summary>
        public Texture2D Texture { get; private set; }

        /// <summary>Length of the whole animation in seconds.</summary>
        public float time { get; private set; }

        public int NumFrames { get { return _rects.Length; } }

        public Rectangle SourceRectangle(int index)
        {
            return _rects[index];
        }

        public int GetIndex(string name)
        {
            int index;
            if (!_indices.TryGetValue(name, out index))
                throw new KeyNotFoundException("Sprite sheet has no frame named " + name);
            return index;
        }
    }

    /// <summary>Reads what the pipeline's sprite-sheet writer wrote: texture, time, frame count, then name and rectangle per frame.</summary>
    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            Texture2D texture = input.ReadObject<Texture2D>();
            float time = input.ReadSingle();
            int count = input.ReadInt32();
            string[] names = new string[count];
            Rectangle[] rects = new Rectangle[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = input.ReadString();
                rects[i] = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
            }
            return new SpriteSheet(texture, time, names, rects);
        }
    }
}
