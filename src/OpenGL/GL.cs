/*
 * Binds each GL function the demo calls to its exported symbol in libGL.so.1 through P/Invoke,
 * with GL enums mapped to the program's enum types and object names passed as uint. Most members
 * are bare externs. The few managed wrappers turn an int byte count or offset into the
 * pointer-sized argument GL expects, or wrap an array call for callers that want a single name.
 * The runtime resolves a symbol on its first call, so a missing library or entry point throws at
 * that call, not at startup. Every call acts on the context current on the calling thread.
 */
using System;
using System.Runtime.InteropServices;

namespace OpenGL
{
    /// <summary>
    /// The GL entry points the demo calls, bound straight to Mesa's libGL.
    /// </summary>
    public static class GL
    {
        [DllImport("libGL.so.1", EntryPoint = "glActiveTexture")]
        public static extern void ActiveTexture(TextureUnit texture);

        [DllImport("libGL.so.1", EntryPoint = "glAttachShader")]
        public static extern void AttachShader(uint program, uint shader);

        [DllImport("libGL.so.1", EntryPoint = "glBindBuffer")]
        public static extern void BindBuffer(VertexBufferObject target, uint buffer);

        /// <summary>
        /// index picks one binding point of an indexed target, such as a uniform block binding, and
        /// the whole buffer is bound there.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glBindBufferBase")]
        public static extern void BindBufferBase(VertexBufferObject target, int index, uint buffer);

        [DllImport("libGL.so.1", EntryPoint = "glBindFramebuffer")]
        public static extern void BindFramebuffer(FramebufferTarget target, uint framebuffer);

        [DllImport("libGL.so.1", EntryPoint = "glBindSampler")]
        public static extern void BindSampler(uint unit, uint sampler);

        [DllImport("libGL.so.1", EntryPoint = "glBindTexture")]
        public static extern void BindTexture(TextureTarget target, uint texture);

        [DllImport("libGL.so.1", EntryPoint = "glBindVertexArray")]
        public static extern void BindVertexArray(uint array);

        [DllImport("libGL.so.1", EntryPoint = "glBlendFunc")]
        public static extern void BlendFunc(BlendCap sfactor, BlendCap dfactor);

        /// <summary>
        /// The X1 and Y1 edges are exclusive and the copy scales when the rectangles differ; filter
        /// must be nearest when mask includes depth or stencil.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glBlitFramebuffer")]
        public static extern void BlitFramebuffer(int srcX0, int srcY0, int srcX1, int srcY1, int dstX0, int dstY0, int dstX1, int dstY1, ClearBufferMask mask, TextureMinFilter filter);

        /// <summary>
        /// size is in bytes; data may be IntPtr.Zero to reserve storage only.
        /// </summary>
        public static void BufferData(VertexBufferObject target, int size, IntPtr data, VertexBufferObject usage)
        {
            // GL takes the size as a pointer-sized GLsizeiptr, so the int is widened to an IntPtr;
            // one upload is therefore capped at int.MaxValue bytes.
            glBufferData(target, new IntPtr(size), data, usage);
        }

        /// <summary>
        /// size counts bytes, not floats: 12 floats are 48 bytes. GL copies the data into the
        /// buffer's store during the call, so the array is needed only for the call itself.
        /// </summary>
        public static void BufferDataf(VertexBufferObject target, int size, float[] data, VertexBufferObject usage)
        {
            glBufferData(target, new IntPtr(size), data, usage);
        }

        /// <summary>
        /// Same as BufferDataf for uint data: 6 values are 24 bytes.
        /// </summary>
        public static void BufferDatai(VertexBufferObject target, int size, uint[] data, VertexBufferObject usage)
        {
            glBufferData(target, new IntPtr(size), data, usage);
        }

        /// <summary>
        /// These three overloads of one entry point differ only in how data is marshalled: as a raw
        /// pointer, or as a float or uint array passed as a pointer to its first element.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glBufferData")]
        private static extern void glBufferData(VertexBufferObject target, IntPtr size, IntPtr data, VertexBufferObject usage);

        [DllImport("libGL.so.1", EntryPoint = "glBufferData")]
        private static extern void glBufferData(VertexBufferObject target, IntPtr size, float[] data, VertexBufferObject usage);

        [DllImport("libGL.so.1", EntryPoint = "glBufferData")]
        private static extern void glBufferData(VertexBufferObject target, IntPtr size, uint[] data, VertexBufferObject usage);

        /// <summary>
        /// Anything but the complete status means the framebuffer bound to target cannot be drawn
        /// to or read from.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glCheckFramebufferStatus")]
        public static extern FramebufferErrorCode CheckFramebufferStatus(FramebufferTarget target);

        [DllImport("libGL.so.1", EntryPoint = "glClear")]
        public static extern void Clear(ClearBufferMask mask);

        [DllImport("libGL.so.1", EntryPoint = "glClearColor")]
        public static extern void ClearColor(float red, float green, float blue, float alpha);

        [DllImport("libGL.so.1", EntryPoint = "glCompileShader")]
        public static extern void CompileShader(uint shader);

        [DllImport("libGL.so.1", EntryPoint = "glCreateProgram")]
        public static extern uint CreateProgram();

        [DllImport("libGL.so.1", EntryPoint = "glCreateShader")]
        public static extern uint CreateShader(ShaderType type);

        /// <summary>
        /// The Delete calls take the first n names of the array and silently skip zero and names
        /// that name no object.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glDeleteBuffers")]
        public static extern void DeleteBuffers(int n, uint[] buffers);

        [DllImport("libGL.so.1", EntryPoint = "glDeleteFramebuffers")]
        public static extern void DeleteFramebuffers(int n, uint[] framebuffers);

        [DllImport("libGL.so.1", EntryPoint = "glDeleteProgram")]
        public static extern void DeleteProgram(uint program);

        [DllImport("libGL.so.1", EntryPoint = "glDeleteShader")]
        public static extern void DeleteShader(uint shader);

        [DllImport("libGL.so.1", EntryPoint = "glDeleteTextures")]
        public static extern void DeleteTextures(int n, uint[] textures);

        [DllImport("libGL.so.1", EntryPoint = "glDeleteVertexArrays")]
        public static extern void DeleteVertexArrays(int n, uint[] arrays);

        [DllImport("libGL.so.1", EntryPoint = "glDepthFunc")]
        public static extern void DepthFunc(CompareFunction func);

        [DllImport("libGL.so.1", EntryPoint = "glDisable")]
        public static extern void Disable(EnableCap cap);

        /// <summary>
        /// The counts are work groups, not invocations; each group runs the local size the shader
        /// declares. A 1920 x 1080 image with a 16 x 16 local size needs 120 x 68 groups, since
        /// 1080 / 16 = 67.5 rounds up.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glDispatchCompute")]
        public static extern void DispatchCompute(uint numGroupsX, uint numGroupsY, uint numGroupsZ);

        [DllImport("libGL.so.1", EntryPoint = "glDrawArrays")]
        public static extern void DrawArrays(BeginMode mode, int first, int count);

        [DllImport("libGL.so.1", EntryPoint = "glDrawBuffer")]
        public static extern void DrawBuffer(DrawBufferMode mode);

        /// <summary>
        /// bufs holds n draw-buffer values, one per fragment output location in order.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glDrawBuffers")]
        public static extern void DrawBuffers(int n, int[] bufs);

        [DllImport("libGL.so.1", EntryPoint = "glEnable")]
        public static extern void Enable(EnableCap cap);

        [DllImport("libGL.so.1", EntryPoint = "glEnableVertexAttribArray")]
        public static extern void EnableVertexAttribArray(int index);

        [DllImport("libGL.so.1", EntryPoint = "glFramebufferTexture")]
        public static extern void FramebufferTexture(FramebufferTarget target, FramebufferAttachment attachment, uint texture, int level);

        [DllImport("libGL.so.1", EntryPoint = "glFramebufferTexture2D")]
        public static extern void FramebufferTexture2D(FramebufferTarget target, FramebufferAttachment attachment, TextureTarget textarget, uint texture, int level);

        /// <summary>
        /// The Gen calls write n new names into the array, so it must hold at least n elements.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glGenBuffers")]
        public static extern void GenBuffers(int n, [Out] uint[] buffers);

        [DllImport("libGL.so.1", EntryPoint = "glGenFramebuffers")]
        public static extern void GenFramebuffers(int n, [Out] uint[] framebuffers);

        [DllImport("libGL.so.1", EntryPoint = "glGenSamplers")]
        public static extern void GenSamplers(int n, [Out] uint[] samplers);

        /// <summary>
        /// One new sampler object's name, for callers that cannot pass an array (Lua).
        /// </summary>
        public static uint GenSampler()
        {
            // A one-element array receives the name.
            var samplers = new uint[1];
            GenSamplers(1, samplers);
            return samplers[0];
        }

        [DllImport("libGL.so.1", EntryPoint = "glGenTextures")]
        public static extern void GenTextures(int n, [Out] uint[] textures);

        [DllImport("libGL.so.1", EntryPoint = "glGenVertexArrays")]
        public static extern void GenVertexArrays(int n, [Out] uint[] arrays);

        /// <summary>
        /// Rebuilds every level below the base level of the texture bound to target from the base
        /// level's image.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glGenerateMipmap")]
        public static extern void GenerateMipmap(GenerateMipmapTarget target);

        /// <summary>
        /// data must have room for every value pname yields; some queries, such as the viewport,
        /// return four ints.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glGetIntegerv")]
        public static extern void GetIntegerv(GetIntegerMode pname, [Out] int[] data);

        /// <summary>
        /// bufSize is the capacity of infoLog in bytes, counting the terminating null; length
        /// receives the count written without it, so only the first length bytes hold the log text.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glGetProgramInfoLog")]
        public static extern void GetProgramInfoLog(uint program, uint bufSize, out uint length, [Out] byte[] infoLog);

        /// <summary>
        /// GL writes the queried value into parameters[0]; a one-element array suffices for status
        /// and log-length queries.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glGetProgramiv")]
        public static extern void GetProgramiv(uint program, ProgramParameter pname, [Out] uint[] parameters);

        [DllImport("libGL.so.1", EntryPoint = "glGetShaderInfoLog")]
        public static extern void GetShaderInfoLog(uint shader, uint bufSize, out uint length, [Out] byte[] infoLog);

        [DllImport("libGL.so.1", EntryPoint = "glGetShaderiv")]
        public static extern void GetShaderiv(uint shader, ShaderParameter pname, [Out] uint[] parameters);

        /// <summary>
        /// pixels must point to room for the whole level, with rows padded to the pack alignment (4
        /// bytes by default): a 256 x 256 RGBA unsigned-byte level needs 262144 bytes.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glGetTexImage")]
        public static extern void GetTexImage(TextureTarget target, int level, PixelFormat format, PixelType type, IntPtr pixels);

        [DllImport("libGL.so.1", EntryPoint = "glLinkProgram")]
        public static extern void LinkProgram(uint program);

        [DllImport("libGL.so.1", EntryPoint = "glReadBuffer")]
        public static extern void ReadBuffer(DrawBufferMode mode);

        /// <summary>
        /// Reads from the buffer chosen by ReadBuffer and needs room sized as for GetTexImage: 4 x
        /// 4 RGBA bytes take 64 bytes. This takes DataType where GetTexImage takes PixelType for
        /// the same kind of argument.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glReadPixels")]
        public static extern void ReadPixels(int x, int y, int width, int height, PixelFormat format, DataType type, IntPtr pixels);

        [DllImport("libGL.so.1", EntryPoint = "glSamplerParameteri")]
        public static extern void SamplerParameteri(uint sampler, TextureParameterName pname, int param);

        [DllImport("libGL.so.1", EntryPoint = "glScissor")]
        public static extern void Scissor(int x, int y, int width, int height);

        /// <summary>
        /// length is the address of the length array; 0 (null) reads each source up to its terminator.
        /// </summary>
        public static void ShaderSource(uint shader, int count, string[] source, int length)
        {
            glShaderSource(shader, count, source, new IntPtr(length));
        }

        /// <summary>
        /// Each string is marshalled as a null-terminated ANSI copy and the array as an array of
        /// pointers to them; GL copies the source during the call, so those copies can be freed
        /// right after.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glShaderSource")]
        private static extern void glShaderSource(uint shader, int count, string[] source, IntPtr length);

        /// <summary>
        /// With pixels as IntPtr.Zero GL allocates the level's storage without filling it; border
        /// must be 0.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glTexImage2D")]
        public static extern void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr pixels);

        [DllImport("libGL.so.1", EntryPoint = "glTexParameteri")]
        public static extern void TexParameteri(TextureTarget target, TextureParameterName pname, int param);

        [DllImport("libGL.so.1", EntryPoint = "glUniform1f")]
        public static extern void Uniform1f(int location, float v0);

        [DllImport("libGL.so.1", EntryPoint = "glUniform1i")]
        public static extern void Uniform1i(int location, int v0);

        [DllImport("libGL.so.1", EntryPoint = "glUniform3f")]
        public static extern void Uniform3f(int location, float v0, float v1, float v2);

        /// <summary>
        /// value holds 16 floats per matrix, count matrices in all, read column by column unless
        /// transpose asks GL to read rows.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glUniformMatrix4fv")]
        public static extern void UniformMatrix4fv(int location, uint count, Boole transpose, float[] value);

        [DllImport("libGL.so.1", EntryPoint = "glUseProgram")]
        public static extern void UseProgram(uint program);

        /// <summary>
        /// offset is the byte offset into the bound buffer.
        /// </summary>
        public static void VertexAttribIPointer(int index, int size, PointerType type, int stride, int offset)
        {
            // Unlike VertexAttribPointer, the values reach the shader as integers with no
            // conversion to float, so type must be an integer type.
            glVertexAttribIPointer(index, size, type, stride, new IntPtr(offset));
        }

        [DllImport("libGL.so.1", EntryPoint = "glVertexAttribIPointer")]
        private static extern void glVertexAttribIPointer(int index, int size, PointerType type, int stride, IntPtr pointer);

        /// <summary>
        /// With a buffer bound to the array target, GL reads the pointer argument as a byte offset
        /// into it: for a 20-byte vertex of 3 position floats followed by 2 texture floats, stride
        /// is 20 and the texture attribute's offset is 12.
        /// </summary>
        public static void VertexAttribPointer(int index, int size, PointerType type, Boole normalized, int stride, int offset)
        {
            glVertexAttribPointer(index, size, type, normalized, stride, new IntPtr(offset));
        }

        [DllImport("libGL.so.1", EntryPoint = "glVertexAttribPointer")]
        private static extern void glVertexAttribPointer(int index, int size, PointerType type, Boole normalized, int stride, IntPtr pointer);

        /// <summary>
        /// Maps normalized device coordinates to window pixels, with x and y as the lower-left
        /// corner.
        /// </summary>
        [DllImport("libGL.so.1", EntryPoint = "glViewport")]
        public static extern void Viewport(int x, int y, int width, int height);
    }
}
