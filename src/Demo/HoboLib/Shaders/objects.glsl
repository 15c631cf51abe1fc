// Per-object data that Scene binds at BufferBindPoint: 32 parameters per object (the slots of
// ObjectParameters), the world matrices and the joint matrices, all indexed by the object's
// index (ObjectID).
layout(std430, binding=6) readonly buffer ObjectBlock { float object_parameters[]; };
layout(std430, binding=8) readonly buffer ObjectMatrixBlock2 { mat4 object_worldmats[]; };
layout(std430, binding=9) readonly buffer ObjectMatrixBlock3 { mat4 object_jointmats[]; };

float objectParameter(int id, int slot) {
    return object_parameters[id * 32 + slot];
}
