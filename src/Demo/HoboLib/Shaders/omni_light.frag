#version 430 core
#include "objects.glsl"
#include "brdf.glsl"

layout(location=4) uniform mat4 InverseProjectionMatrix;
layout(location=5) uniform mat4 InverseViewMatrix;
layout(location=30) uniform vec3 CameraPosition;
layout(location=70) uniform int ObjectID;

// G-buffer on units 0 to 3, the light's shadow cube map on unit 4.
layout(location=40) uniform sampler2D AlbedoMap;
layout(location=41) uniform sampler2D NormalMap;
layout(location=42) uniform sampler2D MetallicRoughnessAOMap;
layout(location=43) uniform sampler2D DepthMap;
layout(location=44) uniform samplerCube ShadowMap;

flat in vec3 v_lightPosition;

layout(location=0) out vec3 out_color;

// Parameter slots of a light (ObjectParameters).
const int LightColorR = 21;
const int LightBrightness = 24;
const int LightRadius = 25;
const int LightFalloffConstant = 26;
const int LightCastShadow = 29;
const int LightAbsoluteShadowBias = 30;
const int LightRelativeShadowBias = 31;

// Offsets for percentage-closer filtering around the direction to the shadow map.
const vec3 ShadowOffsets[20] = vec3[](
    vec3( 1,  1,  1), vec3( 1, -1,  1), vec3(-1, -1,  1), vec3(-1,  1,  1),
    vec3( 1,  1, -1), vec3( 1, -1, -1), vec3(-1, -1, -1), vec3(-1,  1, -1),
    vec3( 1,  1,  0), vec3( 1, -1,  0), vec3(-1, -1,  0), vec3(-1,  1,  0),
    vec3( 1,  0,  1), vec3(-1,  0,  1), vec3( 1,  0, -1), vec3(-1,  0, -1),
    vec3( 0,  1,  1), vec3( 0, -1,  1), vec3( 0, -1, -1), vec3( 0,  1, -1));

// The shadow map holds the distance to the light divided by its radius (shadow_cube). The
// absolute bias is in 1/65536 of the radius; the relative bias scales the slope-dependent part,
// which covers the depth change over the filter's footprint.
float shadowFactor(vec3 P, vec3 lightPosition, float radius, float NdotL, float absoluteBias, float relativeBias) {
    vec3 fromLight = P - lightPosition;
    float dist = length(fromLight);
    float current = dist / radius;
    float resolution = float(textureSize(ShadowMap, 0).x);
    float texel = 2.0 * dist / resolution;
    float tanTheta = clamp(sqrt(max(1.0 - NdotL * NdotL, 0.0)) / max(NdotL, 1e-4), 0.0, 10.0);
    float filterRadius = 1.5;
    float bias = absoluteBias / 65536.0 + relativeBias * tanTheta * texel * (1.0 + filterRadius) / radius;
    float lit = 0.0;
    for (int i = 0; i < 20; ++i) {
        float closest = texture(ShadowMap, fromLight + ShadowOffsets[i] * texel * filterRadius).r;
        lit += (current - bias <= closest) ? 1.0 : 0.0;
    }
    return lit / 20.0;
}

void main() {
    ivec2 pixel = ivec2(gl_FragCoord.xy);
    float depth = texelFetch(DepthMap, pixel, 0).r;
    // Nothing but the background here.
    if (depth >= 1.0)
        discard;

    // Position from depth.
    vec2 uv = gl_FragCoord.xy / vec2(textureSize(DepthMap, 0));
    vec4 viewPosition = InverseProjectionMatrix * vec4(vec3(uv, depth) * 2.0 - 1.0, 1.0);
    vec3 P = (InverseViewMatrix * vec4(viewPosition.xyz / viewPosition.w, 1.0)).xyz;

    vec3 lightPosition = v_lightPosition;
    vec3 color = vec3(objectParameter(ObjectID, LightColorR),
                      objectParameter(ObjectID, LightColorR + 1),
                      objectParameter(ObjectID, LightColorR + 2));
    float brightness = objectParameter(ObjectID, LightBrightness);
    float radius = objectParameter(ObjectID, LightRadius);
    vec3 falloff = vec3(objectParameter(ObjectID, LightFalloffConstant),
                        objectParameter(ObjectID, LightFalloffConstant + 1),
                        objectParameter(ObjectID, LightFalloffConstant + 2));

    vec3 toLight = lightPosition - P;
    float dist = length(toLight);
    if (dist >= radius)
        discard;
    vec3 L = toLight / max(dist, 1e-6);

    vec3 N = normalize(texelFetch(NormalMap, pixel, 0).xyz);
    float NdotL = dot(N, L);
    if (NdotL <= 0.0)
        discard;

    vec3 albedo = texelFetch(AlbedoMap, pixel, 0).rgb;
    vec3 mrao = texelFetch(MetallicRoughnessAOMap, pixel, 0).rgb;
    float metallic = mrao.x;
    float roughness = max(mrao.y, 0.04);

    // Falloff: constant, linear and quadratic terms of the distance.
    float attenuation = brightness / max(falloff.x + falloff.y * dist + falloff.z * dist * dist, 1e-4);

    float shadow = 1.0;
    if (objectParameter(ObjectID, LightCastShadow) != 0.0)
        shadow = shadowFactor(P, lightPosition, radius, NdotL,
                              objectParameter(ObjectID, LightAbsoluteShadowBias),
                              objectParameter(ObjectID, LightRelativeShadowBias));

    vec3 V = normalize(CameraPosition - P);
    vec3 H = normalize(V + L);
    float NdotV = max(dot(N, V), 1e-4);
    float NdotH = max(dot(N, H), 0.0);
    vec3 F0 = mix(vec3(0.04), albedo, metallic);
    vec3 F = fresnelSchlick(max(dot(H, V), 0.0), F0);
    float D = distributionGGX(NdotH, roughness);
    float G = geometrySmith(NdotV, NdotL, roughness);
    vec3 specular = D * G * F / (4.0 * NdotV * NdotL + 1e-4);
    vec3 kD = (1.0 - F) * (1.0 - metallic);

    out_color = (kD * albedo / PI + specular) * color * attenuation * NdotL * shadow;
}
