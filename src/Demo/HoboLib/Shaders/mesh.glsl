// Mesh data pulled from the storage buffers that ObjLoader makes and Geometry binds: 0 positions
// (3 floats each), 1 texcoords (2), 2 normals (3), and for skinned meshes 3 weights, 4 weight
// indices (object index of the joint) and 5 weight control (start and count per position).
// Attribute 0 holds, per corner, the position, texcoord and normal index. Needs objects.glsl.
layout(location=0) in uvec3 in_corner;

layout(std430, binding=0) readonly buffer MeshVertices { float mesh_vertices[]; };
layout(std430, binding=1) readonly buffer MeshTexcoords { float mesh_texcoords[]; };
layout(std430, binding=2) readonly buffer MeshNormals { float mesh_normals[]; };
layout(std430, binding=3) readonly buffer MeshWeights { float mesh_weights[]; };
layout(std430, binding=4) readonly buffer MeshWeightIndices { uint mesh_weightindices[]; };
layout(std430, binding=5) readonly buffer MeshWeightControl { uint mesh_weightctrl[]; };

layout(location=2) uniform mat4 WorldMatrix;
layout(location=3) uniform int HasWeights;
layout(location=71) uniform mat4 PrefixMatrix;

vec3 meshPosition(uint i) {
    return vec3(mesh_vertices[3u * i], mesh_vertices[3u * i + 1u], mesh_vertices[3u * i + 2u]);
}

vec3 meshNormal(uint i) {
    return vec3(mesh_normals[3u * i], mesh_normals[3u * i + 1u], mesh_normals[3u * i + 2u]);
}

vec2 meshTexcoord(uint i) {
    return vec2(mesh_texcoords[2u * i], mesh_texcoords[2u * i + 1u]);
}

// The object's world matrix, or for a skinned mesh the weighted sum of its joints' world matrices
// times their joint matrices, placed by the prefix matrix (instancing).
mat4 meshMatrix(uint position) {
    if (HasWeights == 0)
        return WorldMatrix;
    uint start = mesh_weightctrl[2u * position];
    uint count = mesh_weightctrl[2u * position + 1u];
    mat4 m = mat4(0.0);
    for (uint i = 0u; i < count; ++i) {
        uint joint = mesh_weightindices[start + i];
        m += mesh_weights[start + i] * (object_worldmats[joint] * object_jointmats[joint]);
    }
    return PrefixMatrix * m;
}
