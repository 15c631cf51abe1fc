/*
 * Base for shader nodes: it publishes itself on a self output, leaves inputs and Shader to
 * subclasses, and offers SetParams as their uniform hook.
 */
using OpenGL;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo.Legacy.Nodes
{
    public class ShaderNode : IGenericLuaUserData
    {
        protected Pins inputs = new Pins();

        protected Pins outputs = new Pins
        {
            { "self", new Pin<ShaderNode>() }
        };

        public Shader Shader { get; protected set; }

        public ShaderNode()
        {
            outputs.Set("self", this);
        }

        public virtual void SetParams()
        {
        }

        /// <summary>
        /// Looks the location up on every call; a name that is not an active uniform yields -1 and
        /// is skipped. Like any glUniform call, it targets the currently bound program.
        /// </summary>
        protected void SetUniform1F(string location, float value)
        {
            var uniformIndex = GL.GetUniformLocation(Shader.prg, location);
            if (uniformIndex != -1)
                GL.Uniform1f(uniformIndex, value);
        }
    }
}
