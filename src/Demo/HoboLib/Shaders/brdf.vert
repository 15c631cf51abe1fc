#version 430 core

layout(location=0) in vec3 in_position;

out vec2 v_texcoord;

void main() {
    v_texcoord = in_position.xy * 0.5 + 0.5;
    gl_Position = vec4(in_position.xy, 0.0, 1.0);
}
