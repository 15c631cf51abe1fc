/*
 * Owns one GL vertex array object: generated on acquisition, bound after an acquisition check,
 * unbound by binding 0, and deleted on disposal.
 */
using OpenGL;

namespace Syvidor.Demo.HoboLib.Gpu
{
    public class VertexArray : BaseDisposable
    {
        uint _vao;

        public VertexArray(string name) : base(name)
        {
        }

        public void Bind()
        {
            AssertAcquired();
            GL.BindVertexArray(_vao);
        }

        public void Unbind()
        {
            // Restores no earlier binding; afterwards no vertex array is bound.
            GL.BindVertexArray(0);
        }

        protected override void AcquireResources()
        {
            uint[] vao = new uint[1];
            GL.GenVertexArrays(1, vao);
            _vao = vao[0];
        }

        protected override void DisposeResources()
        {
            GL.DeleteVertexArrays(1, new uint[] { _vao });
        }
    }
}
