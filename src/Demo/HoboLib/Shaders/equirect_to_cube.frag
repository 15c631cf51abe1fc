#version 430 core

const float PI = 3.14159265359;

// The equirectangular image; row v = 0 is the top (+Y).
layout(location=50) uniform sampler2D EnvironmentMap;

in vec3 g_direction;

layout(location=0) out vec4 out_color;

vec3 texel(ivec2 p, ivec2 size) {
    p.x = ((p.x % size.x) + size.x) % size.x;
    p.y = clamp(p.y, 0, size.y - 1);
    return texelFetch(EnvironmentMap, p, 0).rgb;
}

// Bilinear by hand, wrapping around in u. The sampler's own filtering is not used: every texture
// gets the maximum anisotropy, which on Mesa smears the image even at an explicit level, and the
// implicit level would jump where atan wraps.
vec3 bilinear(vec2 uv) {
    ivec2 size = textureSize(EnvironmentMap, 0);
    vec2 p = uv * vec2(size) - 0.5;
    ivec2 i = ivec2(floor(p));
    vec2 f = p - floor(p);
    return mix(mix(texel(i, size), texel(i + ivec2(1, 0), size), f.x),
               mix(texel(i + ivec2(0, 1), size), texel(i + ivec2(1, 1), size), f.x), f.y);
}

void main() {
    vec3 d = normalize(g_direction);
    vec2 uv = vec2(atan(d.z, d.x) / (2.0 * PI) + 0.5, 0.5 - asin(clamp(d.y, -1.0, 1.0)) / PI);
    out_color = vec4(bilinear(uv), 1.0);
}
