/*
 * Shader node that holds three tunable inputs and, in SetParams, writes them as float uniforms
 * into the chromatic_aberration shader. Initialize fetches that shader and must run first, because
 * SetUniform1F reads Shader.
 */
using OpenGL;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy.Nodes {
    public class ChromaticAberration : ShaderNode {

        public ChromaticAberration() {
            inputs.Add("numSamples", 50);
            inputs.Add("blur", 1.25f);
            inputs.Add("falloff", 3f);
        }

        public void Initialize() {
            LegacyResources.Load();
            Shader = Jco.GetShader("chromatic_aberration");
        }

        public override void SetParams() {
            // The input numSamples feeds the uniform sampleCount, and the int converts implicitly
            // to float.
            SetUniform1F("sampleCount", inputs.Get<int>("numSamples"));
            SetUniform1F("blur", inputs.Get<float>("blur"));
            SetUniform1F("falloff", inputs.Get<float>("falloff"));
        }
    }
}
