#version 430 core

layout(location=0) in vec3 in_position;

// The unit cube; the geometry stage projects it into the faces.
void main() {
    gl_Position = vec4(in_position, 1.0);
}
