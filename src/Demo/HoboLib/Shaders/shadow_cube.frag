#version 430 core

layout(location=31) uniform vec3 LightPosition;
layout(location=33) uniform float LightRadius;

in vec3 g_position;

// Depth is the distance to the light divided by its radius; omni_light compares against it.
void main() {
    gl_FragDepth = length(g_position - LightPosition) / LightRadius;
}
