// Bloom pass 1, pixel shader for SpriteBatch (DesktopGL): keeps only what is brighter than threshold,
// rescaled so threshold maps to 0 and full brightness to 1. Built by the ContentPipeline GLSL effect processor.
uniform float threshold;
uniform sampler2D spriteTexture;

varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 c = texture2D(spriteTexture, vTexCoord0.xy);
    gl_FragColor = clamp((c - threshold) / (1.0 - threshold), 0.0, 1.0);
}
