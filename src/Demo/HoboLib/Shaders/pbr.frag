#version 430 core
#include "brdf.glsl"

// Material (Material.Bind): Kd unit 0, Ka 1, Pm 2, Pr 3, normal 4, Ke 8.
layout(location=10) uniform sampler2D KdMap;
layout(location=11) uniform vec3 Kd;
layout(location=12) uniform sampler2D KaMap;
layout(location=13) uniform float Ka;
layout(location=14) uniform sampler2D PmMap;
layout(location=15) uniform float Pm;
layout(location=16) uniform sampler2D PrMap;
layout(location=17) uniform float Pr;
layout(location=18) uniform sampler2D NormMap;
layout(location=80) uniform sampler2D KeMap;
layout(location=81) uniform vec3 Ke;

// Image-based lighting of the active sky (units 5, 6, 7), scaled by the sky material's Ke.
layout(location=20) uniform samplerCube IrradianceMap;
layout(location=21) uniform samplerCube PrefilterMap;
layout(location=22) uniform sampler2D BrdfLutMap;
layout(location=23) uniform vec3 IblIntensity;

layout(location=30) uniform vec3 CameraPosition;

in vec3 v_position;
in vec3 v_normal;
in vec2 v_texcoord;

// The G-buffer that Scene attaches.
layout(location=0) out vec3 out_color;
layout(location=1) out vec3 out_normal;
layout(location=2) out vec3 out_albedo;
layout(location=3) out vec3 out_mrao;

// The prefiltered map holds roughness 0, 0.25, .. 1 in mip levels 0 to 4.
const float PrefilterMaxLevel = 4.0;

// Tangent frame from the screen-space derivatives of position and texcoord. The texcoords' v is
// flipped on load, so the bitangent is turned back to the file's +v.
vec3 perturbNormal(vec3 N, vec3 p, vec2 uv) {
    vec3 t = texture(NormMap, uv).xyz * 2.0 - 1.0;
    vec3 dp1 = dFdx(p);
    vec3 dp2 = dFdy(p);
    vec2 duv1 = dFdx(uv);
    vec2 duv2 = dFdy(uv);
    vec3 dp2perp = cross(dp2, N);
    vec3 dp1perp = cross(N, dp1);
    vec3 T = dp2perp * duv1.x + dp1perp * duv2.x;
    vec3 B = -(dp2perp * duv1.y + dp1perp * duv2.y);
    float len2 = max(dot(T, T), dot(B, B));
    if (len2 <= 0.0)
        return N;
    float invmax = inversesqrt(len2);
    return normalize(mat3(T * invmax, B * invmax, N) * t);
}

void main() {
    // Colour maps are sRGB; shading is linear.
    vec3 albedo = pow(texture(KdMap, v_texcoord).rgb, vec3(2.2)) * Kd;
    float ao = texture(KaMap, v_texcoord).r * Ka;
    float metallic = clamp(texture(PmMap, v_texcoord).r * Pm, 0.0, 1.0);
    float roughness = clamp(texture(PrMap, v_texcoord).r * Pr, 0.04, 1.0);
    vec3 emission = texture(KeMap, v_texcoord).rgb * Ke;

    vec3 N = perturbNormal(normalize(v_normal), v_position, v_texcoord);
    vec3 V = normalize(CameraPosition - v_position);
    float NdotV = max(dot(N, V), 1e-4);

    vec3 F0 = mix(vec3(0.04), albedo, metallic);
    vec3 F = fresnelSchlickRoughness(NdotV, F0, roughness);
    vec3 kD = (1.0 - F) * (1.0 - metallic);

    vec3 diffuse = texture(IrradianceMap, N).rgb * albedo;
    vec3 prefiltered = textureLod(PrefilterMap, reflect(-V, N), roughness * PrefilterMaxLevel).rgb;
    vec2 brdf = texture(BrdfLutMap, vec2(NdotV, roughness)).rg;
    vec3 specular = prefiltered * (F * brdf.x + brdf.y);

    out_color = (kD * diffuse + specular) * ao * IblIntensity + emission;
    out_normal = N;
    out_albedo = albedo;
    out_mrao = vec3(metallic, roughness, ao);
}
