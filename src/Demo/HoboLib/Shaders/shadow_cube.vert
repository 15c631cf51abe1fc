#version 430 core
#include "objects.glsl"
#include "mesh.glsl"

// World position; the geometry stage projects it into the faces.
void main() {
    gl_Position = meshMatrix(in_corner.x) * vec4(meshPosition(in_corner.x), 1.0);
}
