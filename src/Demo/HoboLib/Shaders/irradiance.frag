#version 430 core

const float PI = 3.14159265359;

layout(location=50) uniform samplerCube EnvironmentMap;

in vec3 g_direction;

layout(location=0) out vec4 out_color;

// A mip level of the environment about as coarse as the sample spacing.
const float SampleLevel = 4.0;
const float SampleDelta = 0.05;

// Cosine-weighted integral of the radiance over the hemisphere about the direction, divided by
// PI: a Riemann sum over polar coordinates.
void main() {
    vec3 N = normalize(g_direction);
    vec3 up = abs(N.y) < 0.999 ? vec3(0.0, 1.0, 0.0) : vec3(1.0, 0.0, 0.0);
    vec3 right = normalize(cross(up, N));
    up = cross(N, right);

    vec3 sum = vec3(0.0);
    float count = 0.0;
    for (float phi = 0.0; phi < 2.0 * PI; phi += SampleDelta) {
        for (float theta = 0.0; theta < 0.5 * PI; theta += SampleDelta) {
            vec3 t = vec3(sin(theta) * cos(phi), sin(theta) * sin(phi), cos(theta));
            vec3 dir = t.x * right + t.y * up + t.z * N;
            sum += textureLod(EnvironmentMap, dir, SampleLevel).rgb * cos(theta) * sin(theta);
            count += 1.0;
        }
    }
    out_color = vec4(PI * sum / count, 1.0);
}
