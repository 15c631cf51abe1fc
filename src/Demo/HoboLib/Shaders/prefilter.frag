#version 430 core
#include "brdf.glsl"

layout(location=50) uniform samplerCube EnvironmentMap;
layout(location=51) uniform float EnvironmentMapResolution;
layout(location=52) uniform float PrefilterRoughness;

in vec3 g_direction;

layout(location=0) out vec4 out_color;

// Few samples, each from a mip level as wide as its share of the lobe, keep it smooth and cheap
// on a software renderer.
const uint SampleCount = 64u;

// GGX importance sampling with N = V = the direction. Each sample reads the environment mip level
// whose texel covers about the sample's solid angle.
void main() {
    vec3 N = normalize(g_direction);
    if (PrefilterRoughness <= 0.0) {
        out_color = vec4(textureLod(EnvironmentMap, N, 0.0).rgb, 1.0);
        return;
    }
    vec3 V = N;
    float texelSolidAngle = 4.0 * PI / (6.0 * EnvironmentMapResolution * EnvironmentMapResolution);

    vec3 sum = vec3(0.0);
    float weight = 0.0;
    for (uint i = 0u; i < SampleCount; ++i) {
        vec3 H = importanceSampleGGX(hammersley(i, SampleCount), N, PrefilterRoughness);
        vec3 L = normalize(2.0 * dot(V, H) * H - V);
        float NdotL = dot(N, L);
        if (NdotL > 0.0) {
            float NdotH = max(dot(N, H), 0.0);
            float HdotV = max(dot(H, V), 0.0);
            float pdf = distributionGGX(NdotH, PrefilterRoughness) * NdotH / (4.0 * HdotV) + 1e-4;
            float sampleSolidAngle = 1.0 / (float(SampleCount) * pdf + 1e-4);
            float level = max(0.5 * log2(sampleSolidAngle / texelSolidAngle), 0.0);
            sum += textureLod(EnvironmentMap, L, level).rgb * NdotL;
            weight += NdotL;
        }
    }
    out_color = vec4(sum / max(weight, 1e-4), 1.0);
}
