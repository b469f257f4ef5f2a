// Bloom blur pass, pixel shader for SpriteBatch (DesktopGL): 9-tap Gaussian blur (sigma 2 texels) along uvStep,
// one texel step in the blur direction. Built by the ContentPipeline GLSL effect processor.
uniform vec2 uvStep;
uniform sampler2D spriteTexture;

varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 uv = vTexCoord0.xy;
    vec4 sum = texture2D(spriteTexture, uv) * 0.2042;
    sum += (texture2D(spriteTexture, uv + uvStep) + texture2D(spriteTexture, uv - uvStep)) * 0.1802;
    sum += (texture2D(spriteTexture, uv + 2.0 * uvStep) + texture2D(spriteTexture, uv - 2.0 * uvStep)) * 0.1238;
    sum += (texture2D(spriteTexture, uv + 3.0 * uvStep) + texture2D(spriteTexture, uv - 3.0 * uvStep)) * 0.0663;
    sum += (texture2D(spriteTexture, uv + 4.0 * uvStep) + texture2D(spriteTexture, uv - 4.0 * uvStep)) * 0.0276;
    gl_FragColor = sum;
}
