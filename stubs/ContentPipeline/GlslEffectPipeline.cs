// Stands in for MonoGame's effect compiler, which cannot run on Linux for DesktopGL: packs a GLSL pixel shader
// into MGFX (version 10, OpenGL profile) for the runtime's Effect, with no vertex shader so SpriteBatch's stays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace ContentPipeline
{
    [ContentImporter(".glsl", DisplayName = "GLSL Effect Importer", DefaultProcessor = "GlslEffectProcessor")]
    public class GlslEffectImporter : ContentImporter<EffectContent>
    {
        public override EffectContent Import(string filename, ContentImporterContext context)
        {
            return new EffectContent
            {
                EffectCode = File.ReadAllText(filename),
                Identity = new ContentIdentity(filename),
            };
        }
    }

    /// <summary>
    /// Each "uniform float|vec2|vec3|vec4 name;" becomes an effect parameter with its own vec4 in the constant
    /// buffer ps_uniforms_vec4; each "uniform sampler2D name;" becomes a Texture2D parameter on texture and
    /// sampler slot = its declaration order. One technique, one pass, pixel shader only.
    /// </summary>
    [ContentProcessor(DisplayName = "GLSL Effect Processor")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        const string BufferName = "ps_uniforms_vec4";
        static readonly Regex Uniform = new Regex(@"^\s*uniform\s+(float|vec2|vec3|vec4|sampler2D)\s+(\w+)\s*;[^\n]*$", RegexOptions.Multiline);

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            if (context.TargetPlatform != TargetPlatform.DesktopGL)
                throw new InvalidContentException("GLSL effects build only for DesktopGL", input.Identity);
            if (input.EffectCode.Contains("#version"))
                throw new InvalidContentException("leave out #version: the shader must match SpriteBatch's vertex shader", input.Identity);

            var values = new List<Match>();
            var samplers = new List<Match>();
            foreach (Match m in Uniform.Matches(input.EffectCode))
                (m.Groups[1].Value == "sampler2D" ? samplers : values).Add(m);

            var glsl = new StringBuilder("#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n");
            if (values.Count > 0)
                glsl.Append("uniform vec4 " + BufferName + "[" + values.Count + "];\n");
            string[] swizzle = { ".x", ".xy", ".xyz", "" };
            for (int i = 0; i < values.Count; i++)
                glsl.Append("#define " + values[i].Groups[2].Value + " " + BufferName + "[" + i + "]" + swizzle[Size(values[i]) - 1] + "\n");
            glsl.Append(Uniform.Replace(input.EffectCode, m => m.Groups[1].Value == "sampler2D" ? m.Value : ""));
            byte[] code = Encoding.ASCII.GetBytes(glsl.ToString());

            // Parameters: the values first (index i), then the samplers (index values.Count + slot).
            var body = new MemoryStream();
            var w = new BinaryWriter(body);

            w.Write(values.Count > 0 ? 1 : 0);                // constant buffers
            if (values.Count > 0)
            {
                w.Write(BufferName);
                w.Write((short)(values.Count * 16));           // size in bytes
                w.Write(values.Count);
                for (int i = 0; i < values.Count; i++)
                {
                    w.Write(i);                                // parameter index
                    w.Write((ushort)(i * 16));                 // byte offset
                }
            }

            w.Write(1);                                        // shaders
            w.Write(false);                                    // pixel shader
            w.Write(code.Length);
            w.Write(code);
            w.Write((byte)samplers.Count);
            for (int s = 0; s < samplers.Count; s++)
            {
                w.Write((byte)0);                              // 2D
                w.Write((byte)s);                              // texture slot
                w.Write((byte)s);                              // sampler slot
                w.Write(false);                                // no sampler state
                w.Write(samplers[s].Groups[2].Value);
                w.Write((byte)(values.Count + s));             // parameter index
            }
            if (values.Count > 0) { w.Write((byte)1); w.Write((byte)0); } else w.Write((byte)0);
            w.Write((byte)0);                                  // attributes

            w.Write(values.Count + samplers.Count);            // parameters
            foreach (Match m in values)
            {
                int columns = Size(m);
                w.Write((byte)(columns == 1 ? 0 : 1));         // Scalar / Vector
                w.Write((byte)3);                              // Single
                w.Write(m.Groups[2].Value);
                w.Write("");                                   // semantic
                w.Write(0);                                    // annotations
                w.Write((byte)1);
                w.Write((byte)columns);
                w.Write(0);                                    // elements
                w.Write(0);                                    // members
                for (int c = 0; c < columns; c++)
                    w.Write(0f);
            }
            foreach (Match m in samplers)
            {
                w.Write((byte)3);                              // Object
                w.Write((byte)7);                              // Texture2D
                w.Write(m.Groups[2].Value);
                w.Write("");
                w.Write(0);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write(0);
                w.Write(0);
            }

            w.Write(1);                                        // techniques
            w.Write("Technique1");
            w.Write(0);
            w.Write(1);                                        // passes
            w.Write("Pass1");
            w.Write(0);
            w.Write(-1);                                       // no vertex shader
            w.Write(0);                                        // pixel shader 0
            w.Write(false); w.Write(false); w.Write(false);    // no blend, depth, rasterizer state
            w.Flush();

            byte[] bodyBytes = body.ToArray();
            var file = new MemoryStream();
            var f = new BinaryWriter(file);
            f.Write(Encoding.ASCII.GetBytes("MGFX"));
            f.Write((byte)10);                                 // version
            f.Write((byte)0);                                  // OpenGL profile
            f.Write(BitConverter.ToInt32(SHA256.HashData(bodyBytes), 0));
            f.Write(bodyBytes);
            f.Write(Encoding.ASCII.GetBytes("MGFX"));
            f.Flush();
            return new CompiledEffectContent(file.ToArray());
        }

        /// <summary>Number of floats in the uniform's type.</summary>
        static int Size(Match m)
        {
            switch (m.Groups[1].Value)
            {
                case "float": return 1;
                case "vec2": return 2;
                case "vec3": return 3;
                default: return 4;
            }
        }
    }
}
