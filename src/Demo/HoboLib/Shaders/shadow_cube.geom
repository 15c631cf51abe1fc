#version 430 core

layout(triangles) in;
layout(triangle_strip, max_vertices=18) out;

layout(location=0) uniform mat4 ProjectionMatrix;
// Views of the faces +X, -X, +Y, -Y, +Z, -Z from the origin (CubeMapDepthCapture).
layout(location=60) uniform mat4 ViewMatrixArray[6];
layout(location=31) uniform vec3 LightPosition;

out vec3 g_position;

// Each triangle goes to all six layers of the cube map, seen from the light.
void main() {
    for (int face = 0; face < 6; ++face) {
        for (int i = 0; i < 3; ++i) {
            g_position = gl_in[i].gl_Position.xyz;
            gl_Layer = face;
            gl_Position = ProjectionMatrix * ViewMatrixArray[face] * vec4(g_position - LightPosition, 1.0);
            EmitVertex();
        }
        EndPrimitive();
    }
}
