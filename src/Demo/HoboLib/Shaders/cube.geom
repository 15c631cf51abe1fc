#version 430 core

layout(triangles) in;
layout(triangle_strip, max_vertices=18) out;

layout(location=0) uniform mat4 ProjectionMatrix;
// Views of the faces +X, -X, +Y, -Y, +Z, -Z from the origin (IblPreprocessor).
layout(location=60) uniform mat4 ViewMatrixArray[6];

out vec3 g_direction;

// Each triangle goes to all six layers of the cube map target.
void main() {
    for (int face = 0; face < 6; ++face) {
        for (int i = 0; i < 3; ++i) {
            g_direction = gl_in[i].gl_Position.xyz;
            gl_Layer = face;
            gl_Position = ProjectionMatrix * ViewMatrixArray[face] * vec4(g_direction, 1.0);
            EmitVertex();
        }
        EndPrimitive();
    }
}
