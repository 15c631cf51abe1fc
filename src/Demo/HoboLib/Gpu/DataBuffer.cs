/*
 * Wraps one OpenGL buffer object and remembers how its contents are laid out, so it can feed a
 * vertex attribute or be bound to an indexed block. Data given to a constructor is kept on the CPU
 * until AcquireResources creates the buffer and uploads it. Each Set method replaces the whole
 * store, binding the buffer first and binding 0 on its target afterwards.
 */
using System;
using OpenGL;

namespace Syvidor.Demo.HoboLib.Gpu {
    public class DataBuffer : BaseDisposable {

        public int Count { get; private set; }

        private uint _buffer;
        private int _dimension; // floats per element
        /// <summary>
        /// Chooses between the integer and the float attribute pointer call in BindToAttribute.
        /// </summary>
        private PointerType _type = PointerType.Float;
        private float[] _floatdata;
        private uint[] _uintdata;
        private VertexBufferObject _target = VertexBufferObject.ArrayBuffer;

        public DataBuffer( string name, VertexBufferObject tgt) : base( name) {
            _target = tgt;
        }

        public DataBuffer( string name, VertexBufferObject tgt, int dim, float[] data) : base( name) {
            _target = tgt;
            _dimension = dim;
            _floatdata = data;
        }

        public DataBuffer( string name, VertexBufferObject tgt, int dim, uint[] data) : base( name) {
            _target = tgt;
            _dimension = dim;
            _uintdata = data;
        }

        public void SetEmptyFloats( int dim, int count) {
            AssertAcquired();
            _dimension = dim;
            _type = PointerType.Float;
            // count is the number of scalar values, not elements: SetEmptyFloats(3, 12) allocates
            // 48 bytes and sets Count to 4. Integer division truncates, so 10 values at dimension
            // 3 give Count 3, and dimension 0 throws.
            Count = count / _dimension;
            GL.BindBuffer( _target, _buffer);
            // Four bytes per value holds for both float and 32-bit integer data.
            GL.BufferData( _target, count * 4, IntPtr.Zero, VertexBufferObject.StaticDraw);
            GL.BindBuffer( _target, 0);
        }

        public void SetEmptyInts( int dim, int count) {
            AssertAcquired();
            _dimension = dim;
            _type = PointerType.Int;
            Count = count / _dimension;
            GL.BindBuffer( _target, _buffer);
            GL.BufferData( _target, count * 4, IntPtr.Zero, VertexBufferObject.StaticDraw);
            GL.BindBuffer( _target, 0);
        }

        public void SetFloats( int dim, float[] data) {
            AssertAcquired();
            _dimension = dim;
            _type = PointerType.Float;
            Count = data.Length / _dimension;
            GL.BindBuffer( _target, _buffer);
            GL.BufferDataf( _target, data.Length * 4, data, VertexBufferObject.StaticDraw);
            GL.BindBuffer( _target, 0);
        }

        public void SetUInts( int dim, uint[] data) {
            AssertAcquired();
            _dimension = dim;
            _type = PointerType.Int;
            Count = data.Length / _dimension;
            GL.BindBuffer( _target, _buffer);
            GL.BufferDatai( _target, data.Length * 4, data, VertexBufferObject.StaticDraw);
            GL.BindBuffer( _target, 0);
        }

        public void BindToAttribute( int index) {
            AssertAcquired();
            GL.BindBuffer( _target, _buffer);
            GL.EnableVertexAttribArray( index);
            // VertexAttribIPointer hands the values to the shader as integers; the float path
            // passes 0 for the normalized flag. The stride is one element, so data must be tightly
            // packed from offset 0. The buffer stays bound because the attribute pointer refers to
            // the buffer bound at call time.
            if (_type == PointerType.Int)
                GL.VertexAttribIPointer( index, _dimension, _type, _dimension*4, 0);
            else
                GL.VertexAttribPointer( index, _dimension, _type, 0, _dimension*4, 0);
        }

        public void BindToBlock( int index) {
            AssertAcquired();
            GL.BindBufferBase( _target, index, _buffer);
        }

        protected override void AcquireResources() {
            uint[] tbuf = new uint[1];
            GL.GenBuffers( 1, tbuf);
            _buffer = tbuf[0];
            if (_floatdata != null) {
                // The arrays are cleared after upload, so the CPU copy is not kept past the first
                // acquire.
                SetFloats( _dimension, _floatdata);
                _floatdata = null;
            }
            if (_uintdata != null) {
                SetUInts( _dimension, _uintdata);
                _uintdata = null;
            }
        }

        protected override void DisposeResources() {
            GL.DeleteBuffers( 1, new [] { _buffer});
        }
    }
}
