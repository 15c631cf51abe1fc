#version 430 core

layout(location=0) in vec3 in_position;

layout(location=0) uniform mat4 ProjectionMatrix;
layout(location=1) uniform mat4 ViewMatrix;

out vec3 v_direction;

// The unit cube around the camera, turned with the view only and pushed to the far plane.
void main() {
    v_direction = in_position;
    vec4 position = ProjectionMatrix * vec4(mat3(ViewMatrix) * in_position, 1.0);
    gl_Position = position.xyww;
}
