// Bloom final pass, pixel shader for SpriteBatch (DesktopGL): combines the blurred bloom (sampler bloomTexture,
// slot 0, the sprite SpriteBatch draws) with the scene (sampler sceneTexture, slot 1). Each gets its saturation
// and intensity; the scene is darkened where the bloom is bright, then the two are added.
// Built by the ContentPipeline GLSL effect processor.
uniform float rawIntensity;
uniform float bloomIntensity;
uniform float rawSaturation;
uniform float bloomSaturation;
uniform sampler2D bloomTexture;
uniform sampler2D sceneTexture;

varying vec4 vFrontColor;
varying vec4 vTexCoord0;

vec3 adjustSaturation(vec3 c, float saturation)
{
    float grey = dot(c, vec3(0.3, 0.59, 0.11));
    return mix(vec3(grey), c, saturation);
}

void main()
{
    vec3 bloom = texture2D(bloomTexture, vTexCoord0.xy).rgb;
    vec3 scene = texture2D(sceneTexture, vTexCoord0.xy).rgb;
    bloom = adjustSaturation(bloom, bloomSaturation) * bloomIntensity;
    scene = adjustSaturation(scene, rawSaturation) * rawIntensity;
    scene *= 1.0 - clamp(bloom, 0.0, 1.0);
    gl_FragColor = vec4(scene + bloom, 1.0);
}
