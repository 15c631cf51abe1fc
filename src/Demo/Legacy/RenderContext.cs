/*
 * Plain data holder for renderer settings; every field is public, unvalidated, and starts as null
 * or false.
 */
using OpenGL;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy {
    public class RenderContext {
		/* Context for the renderer. */
        public mat4 vmatrix, pmatrix;
        public SceneObject sceneroot;
        public Shader objshader;
        public bool z_test_enabled;
        public Shader shaderoverride;
    }
}
