#version 430 core

layout(location=0) uniform sampler2D ColorMap;

in vec2 v_texcoord;

layout(location=0) out vec4 out_color;

void main() {
    out_color = vec4(texture(ColorMap, v_texcoord).rgb, 1.0);
}
