// Build-time half of the sprite sheets the game loads through SpriteSheetRuntime, written from the game's callers:
// reads a plain-text .sheet file, packs its frame images into one texture and writes each frame's rectangle by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace ContentPipeline
{
    /// <summary>A .sheet file after import: the time, and per frame its name and image.</summary>
    public class SpriteSheetSource
    {
        public float Time;
        public List<string> Names = new List<string>();
        public List<string> Paths = new List<string>();
        public Dictionary<string, PixelBitmapContent<Color>> Images = new Dictionary<string, PixelBitmapContent<Color>>();
    }

    public class SpriteSheetContent
    {
        public Texture2DContent Texture;
        public float Time;
        public List<string> Names = new List<string>();
        public List<Rectangle> Rectangles = new List<Rectangle>();
    }

    /// <summary>
    /// One entry a line: "time &lt;seconds&gt;" or "&lt;frame name&gt; &lt;image path relative to the .sheet&gt;".
    /// Blank lines and lines starting with # are skipped.
    /// </summary>
    [ContentImporter(".sheet", DisplayName = "Sprite Sheet Importer", DefaultProcessor = "SpriteSheetProcessor")]
    public class SpriteSheetImporter : ContentImporter<SpriteSheetSource>
    {
        public override SpriteSheetSource Import(string filename, ContentImporterContext context)
        {
            var result = new SpriteSheetSource();
            string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            var textureImporter = new TextureImporter();
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(filename))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int space = line.IndexOfAny(new[] { ' ', '\t' });
                if (space < 0)
                    throw new InvalidContentException(filename + "(" + lineNo + "): expected two fields");
                string key = line.Substring(0, space), value = line.Substring(space + 1).Trim();
                if (key == "time")
                {
                    result.Time = float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                    continue;
                }
                string path = Path.GetFullPath(Path.Combine(dir, value.Replace('\\', '/')));
                if (!result.Images.ContainsKey(path))
                {
                    if (!File.Exists(path))
                        throw new InvalidContentException(filename + "(" + lineNo + "): no image " + path);
                    context.AddDependency(path);
                    TextureContent tex = textureImporter.Import(path, context);
                    tex.ConvertBitmapType(typeof(PixelBitmapContent<Color>));
                    result.Images[path] = (PixelBitmapContent<Color>)tex.Faces[0][0];
                }
                result.Names.Add(key);
                result.Paths.Add(path);
            }
            if (result.Names.Count == 0)
                throw new InvalidContentException(filename + ": no frames");
            return result;
        }
    }

    /// <summary>Packs the frame images into rows of one texture, one rectangle per distinct image.</summary>
    [ContentProcessor(DisplayName = "Sprite Sheet Processor")]
    public class SpriteSheetProcessor : ContentProcessor<SpriteSheetSource, SpriteSheetContent>
    {
        const int Pad = 1;

        public bool PremultiplyAlpha { get; set; } = true;

        public override SpriteSheetContent Process(SpriteSheetSource input, ContentProcessorContext context)
        {
            // Row width: the widest image, or the side of a square holding all of them.
            var paths = new List<string>(input.Images.Keys);
            long area = 0;
            int width = 0;
            foreach (var p in paths)
            {
                var b = input.Images[p];
                area += (long)(b.Width + Pad) * (b.Height + Pad);
                width = Math.Max(width, b.Width);
            }
            width = Math.Max(width, (int)Math.Ceiling(Math.Sqrt(area)));
            paths.Sort((a, b) => input.Images[b].Height.CompareTo(input.Images[a].Height));

            var placed = new Dictionary<string, Rectangle>();
            int x = 0, y = 0, rowHeight = 0, usedWidth = 0;
            foreach (var p in paths)
            {
                var b = input.Images[p];
                if (x > 0 && x + b.Width > width)
                {
                    x = 0;
                    y += rowHeight + Pad;
                    rowHeight = 0;
                }
                placed[p] = new Rectangle(x, y, b.Width, b.Height);
                usedWidth = Math.Max(usedWidth, x + b.Width);
                rowHeight = Math.Max(rowHeight, b.Height);
                x += b.Width + Pad;
            }

            var packed = new PixelBitmapContent<Color>(usedWidth, y + rowHeight);
            foreach (var p in paths)
            {
                var b = input.Images[p];
                BitmapContent.Copy(b, new Rectangle(0, 0, b.Width, b.Height), packed, placed[p]);
            }
            if (PremultiplyAlpha)
            {
                for (int j = 0; j < packed.Height; j++)
                    for (int i = 0; i < packed.Width; i++)
                    {
                        Color c = packed.GetPixel(i, j);
                        packed.SetPixel(i, j, new Color(c.R * c.A / 255, c.G * c.A / 255, c.B * c.A / 255, c.A));
                    }
            }

            var result = new SpriteSheetContent { Time = input.Time };
            result.Texture = new Texture2DContent();
            result.Texture.Mipmaps.Add(packed);
            for (int i = 0; i < input.Names.Count; i++)
            {
                result.Names.Add(input.Names[i]);
                result.Rectangles.Add(placed[input.Paths[i]]);
            }
            return result;
        }
    }

    /// <summary>Writes texture, time, frame count, then name and rectangle per frame; SpriteSheetReader reads it back.</summary>
    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter output, SpriteSheetContent value)
        {
            output.WriteObject(value.Texture);
            output.Write(value.Time);
            output.Write(value.Names.Count);
            for (int i = 0; i < value.Names.Count; i++)
            {
                Rectangle r = value.Rectangles[i];
                output.Write(value.Names[i]);
                output.Write(r.X);
                output.Write(r.Y);
                output.Write(r.Width);
                output.Write(r.Height);
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheetReader, SpriteSheetRuntime";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheet, SpriteSheetRuntime";
        }
    }
}
