#version 430 core
#include "objects.glsl"
#include "mesh.glsl"

layout(location=0) uniform mat4 ProjectionMatrix;
layout(location=1) uniform mat4 ViewMatrix;

out vec3 v_position;
out vec3 v_normal;
out vec2 v_texcoord;

void main() {
    mat4 world = meshMatrix(in_corner.x);
    vec4 position = world * vec4(meshPosition(in_corner.x), 1.0);
    v_position = position.xyz;
    v_normal = transpose(inverse(mat3(world))) * meshNormal(in_corner.z);
    v_texcoord = meshTexcoord(in_corner.y);
    gl_Position = ProjectionMatrix * ViewMatrix * position;
}
