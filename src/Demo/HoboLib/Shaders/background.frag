#version 430 core

layout(location=50) uniform samplerCube EnvironmentMap;
layout(location=23) uniform vec3 IblIntensity;

in vec3 v_direction;

layout(location=0) out vec3 out_color;
layout(location=1) out vec3 out_normal;
layout(location=2) out vec3 out_albedo;
layout(location=3) out vec3 out_mrao;

void main() {
    out_color = texture(EnvironmentMap, v_direction).rgb * IblIntensity;
    out_normal = vec3(0.0);
    out_albedo = vec3(0.0);
    out_mrao = vec3(0.0);
}
