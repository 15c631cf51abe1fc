/*
 * Groups vertex buffers and shader storage buffers, keyed by index, behind one vertex array.
 * Buffers must be added before acquisition, because AcquireResources acquires each one and records
 * the vertex bindings inside the array. Bind then attaches the storage buffers to their blocks and
 * binds the array, and Render draws triangles.
 */
using OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvidor.Demo.HoboLib.Gpu
{
    public class Geometry : BaseDisposable
    {
        Dictionary<int, DataBuffer> _storagebuffers = new Dictionary<int, DataBuffer>();
        Dictionary<int, DataBuffer> _vertexbuffers = new Dictionary<int, DataBuffer>();
        VertexArray _vertexarray;

        public Geometry(string name) : base(name) { }

        public void AddStorageBuffer(int idx, DataBuffer buf)
        {
            // Dictionary.Add throws if the index is already used.
            _storagebuffers.Add(idx, buf);
        }

        public void AddVertexBuffer(int idx, DataBuffer buf)
        {
            _vertexbuffers.Add(idx, buf);
        }

        public void Bind()
        {
            AssertAcquired();
            foreach (var kvp in _storagebuffers)
                kvp.Value.BindToBlock(kvp.Key);
            _vertexarray.Bind();
        }

        public bool HasWeights
        {
            // Storage block index 3 is the one treated as the weights buffer.
            get { return _storagebuffers.ContainsKey(3); }
        }

        public void Render()
        {
            // A vertex buffer at index 0 must exist, because its Count is used as the vertex
            // count.
            GL.DrawArrays(BeginMode.Triangles, 0, _vertexbuffers[0].Count);
        }

        protected override void AcquireResources()
        {
            foreach (var kvp in _storagebuffers)
                kvp.Value.Acquire();

            _vertexarray = new VertexArray(Name + " vao");
            _vertexarray.Acquire();
            // Attribute bindings are recorded into whichever vertex array is bound, so the array
            // is bound around the loop and unbound afterwards.
            _vertexarray.Bind();
            foreach (var kvp in _vertexbuffers)
            {
                kvp.Value.Acquire();
                kvp.Value.BindToAttribute(kvp.Key);
            }
            _vertexarray.Unbind();
        }

        protected override void DisposeResources()
        {
            foreach (var kvp in _storagebuffers)
                kvp.Value.Dispose();
            foreach (var kvp in _vertexbuffers)
                kvp.Value.Dispose();
            _vertexarray?.Dispose();
        }
    }
}
