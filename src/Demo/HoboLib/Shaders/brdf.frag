#version 430 core
#include "brdf.glsl"

in vec2 v_texcoord;

layout(location=0) out vec2 out_brdf;

// The table is smooth; a few samples do, and more cost much time on a software renderer.
const uint SampleCount = 64u;

// Split-sum scale (x) and bias (y) of the GGX BRDF for NdotV = uv.x and roughness = uv.y, with
// N = +Z, so the GGX half vectors need no tangent frame.
void main() {
    float NdotV = max(v_texcoord.x, 1e-3);
    float roughness = v_texcoord.y;
    float a = roughness * roughness;
    vec3 V = vec3(sqrt(1.0 - NdotV * NdotV), 0.0, NdotV);

    float scale = 0.0;
    float bias = 0.0;
    for (uint i = 0u; i < SampleCount; ++i) {
        vec2 xi = hammersley(i, SampleCount);
        float phi = 2.0 * PI * xi.x;
        float cosTheta = sqrt((1.0 - xi.y) / (1.0 + (a * a - 1.0) * xi.y));
        float sinTheta = sqrt(1.0 - cosTheta * cosTheta);
        vec3 H = vec3(cos(phi) * sinTheta, sin(phi) * sinTheta, cosTheta);
        float VdotH = dot(V, H);
        vec3 L = 2.0 * VdotH * H - V;
        float NdotL = L.z;
        if (NdotL > 0.0) {
            float G = geometrySmithIBL(NdotV, NdotL, roughness);
            float Gvis = G * max(VdotH, 0.0) / (H.z * NdotV);
            float Fc = pow(1.0 - max(VdotH, 0.0), 5.0);
            scale += (1.0 - Fc) * Gvis;
            bias += Fc * Gvis;
        }
    }
    out_brdf = vec2(scale, bias) / float(SampleCount);
}
