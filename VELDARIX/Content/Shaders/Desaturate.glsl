// "Fade all" pixel shader for SpriteBatch (DesktopGL): blends each sprite's colour toward its grey luminance,
// desaturationValue 0 = fully grey, 1 = full colour, then applies the SpriteBatch tint.
// Built by the ContentPipeline GLSL effect processor.
uniform float desaturationValue;
uniform sampler2D spriteTexture;

varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 c = texture2D(spriteTexture, vTexCoord0.xy);
    float grey = dot(c.rgb, vec3(0.3, 0.59, 0.11));
    gl_FragColor = vec4(mix(vec3(grey), c.rgb, desaturationValue), c.a) * vFrontColor;
}
