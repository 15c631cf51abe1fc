#version 430 core

const float PI = 3.14159265359;

layout(location=50) uniform samplerCube EnvironmentMap;

in vec3 g_direction;

layout(location=0) out vec4 out_color;

// A grid of directions 6 degrees apart over a mip level of the environment about as coarse (16
// texels a face): smooth enough for the wide cosine lobe, and cheap on a software renderer.
const float SampleLevel = 5.0;
const int PhiSteps = 60;
const int ThetaSteps = 15;

// Cosine-weighted integral of the radiance over the hemisphere about the direction, divided by
// PI: a midpoint sum over polar coordinates.
void main() {
    vec3 N = normalize(g_direction);
    vec3 up = abs(N.y) < 0.999 ? vec3(0.0, 1.0, 0.0) : vec3(1.0, 0.0, 0.0);
    vec3 right = normalize(cross(up, N));
    up = cross(N, right);

    vec3 sum = vec3(0.0);
    for (int i = 0; i < PhiSteps; ++i) {
        float phi = (float(i) + 0.5) * 2.0 * PI / float(PhiSteps);
        for (int j = 0; j < ThetaSteps; ++j) {
            float theta = (float(j) + 0.5) * 0.5 * PI / float(ThetaSteps);
            vec3 t = vec3(sin(theta) * cos(phi), sin(theta) * sin(phi), cos(theta));
            vec3 dir = t.x * right + t.y * up + t.z * N;
            sum += textureLod(EnvironmentMap, dir, SampleLevel).rgb * cos(theta) * sin(theta);
        }
    }
    out_color = vec4(PI * sum / float(PhiSteps * ThetaSteps), 1.0);
}
