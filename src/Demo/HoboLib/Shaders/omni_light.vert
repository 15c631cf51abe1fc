#version 430 core
#include "objects.glsl"

layout(location=0) in vec3 in_position;

layout(location=0) uniform mat4 ProjectionMatrix;
layout(location=1) uniform mat4 ViewMatrix;
layout(location=70) uniform int ObjectID;
layout(location=71) uniform mat4 PrefixMatrix;

// The light's position for the fragment stage. Passed down rather than read from the storage
// buffer there: Mesa leaves storage reads empty in the helper pixels of a quad, and the shadow
// lookup's texture derivatives then go wrong along the sphere's edges.
flat out vec3 v_lightPosition;

// The unit sphere is a coarse polygon that lies inside the true sphere; this enlarges it so it
// covers all of the light's reach.
const float SphereCover = 1.2;

void main() {
    vec3 lightPosition = (PrefixMatrix * object_worldmats[ObjectID])[3].xyz;
    float radius = objectParameter(ObjectID, 25);
    vec3 position = lightPosition + in_position * radius * SphereCover;
    v_lightPosition = lightPosition;
    gl_Position = ProjectionMatrix * ViewMatrix * vec4(position, 1.0);
    // Parts beyond the far plane are kept on it rather than clipped away, so a light larger than
    // the view still covers it.
    if (gl_Position.w > 0.0)
        gl_Position.z = min(gl_Position.z, gl_Position.w);
}
