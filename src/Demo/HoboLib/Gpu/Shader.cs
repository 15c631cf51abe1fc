/*
 * Builds GL programs from ShaderStage objects attached before acquisition. AcquireResources
 * acquires (compiles) each stage, attaches it and links, and throws with GL's info log if
 * compiling or linking fails. The uniform setters write to fixed locations, given as raw ints or
 * UniformID, on the program in use, so Bind must come first. Disposing a Shader also disposes its
 * stages, so a shader owns the stages it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OpenGL;
using Syvidor.Demo.HoboLib.Math;

namespace Syvidor.Demo.HoboLib.Gpu
{
    public class Shader : BaseDisposable
    {
        List<ShaderStage> _stages = new List<ShaderStage>();
        uint _program;

        public Shader(string name) : base(name) { }

        public void Attach(ShaderStage shader)
        {
            _stages.Add(shader);
        }

        string GetProgramInfolog(uint prg)
        {
            uint outlength = 0;
            uint[] infologlength = new uint[1];
            GL.GetProgramiv(prg, ProgramParameter.InfoLogLength, infologlength);
            // If GL reports a length of 0, a 4096-byte buffer is used; only outlength bytes are
            // decoded as ASCII.
            byte[] outlog = infologlength[0] > 0 ? new byte[infologlength[0]] : new byte[4096];
            GL.GetProgramInfoLog(prg, (uint)outlog.Length, out outlength, outlog);
            return Encoding.ASCII.GetString(outlog, 0, (int)outlength);
        }

        void Link()
        {
            GL.LinkProgram(_program);

            uint[] linkresult = new uint[1];
            GL.GetProgramiv(_program, ProgramParameter.LinkStatus, linkresult);
            // On failure the program is deleted before throwing, so the handle is no longer valid.
            if (linkresult[0] == 0x00)
            {
                string infolog = GetProgramInfolog(_program);
                GL.DeleteProgram(_program);
                throw new InvalidOperationException(string.Format("HoboLib.Gpu.Program: error while linking program '{0}':\n{1}", Name, infolog));
            }
        }

        public void Bind()
        {
            AssertAcquired();
            GL.UseProgram(_program);
        }

        public void SetUniformI(int idx, int val)
        {
            GL.Uniform1i(idx, val);
        }

        public void SetUniformI(UniformID idx, int val)
        {
            SetUniformI((int)idx, val);
        }

        public void SetUniformF(int idx, float val)
        {
            GL.Uniform1f(idx, val);
        }

        public void SetUniformF(UniformID idx, float val)
        {
            SetUniformF((int)idx, val);
        }

        public void SetUniformF3(int idx, Vec3 val)
        {
            GL.Uniform3f(idx, val.X, val.Y, val.Z);
        }

        public void SetUniformF3(UniformID idx, Vec3 val)
        {
            SetUniformF3((int)idx, val);
        }

        public void SetUniformM(int idx, Mat4 val)
        {
            // The 0 is the transpose flag, so ToArray's float order is uploaded as is.
            GL.UniformMatrix4fv(idx, 1, 0, val.ToArray());
        }

        public void SetUniformM(UniformID idx, Mat4 val)
        {
            SetUniformM((int)idx, val);
        }

        public void SetUniformM(UniformID idx, Mat4[] val)
        {
            // Places matrices back to back, 16 floats each, with matrix i at indices i*16 to
            // i*16+15. Example: 3 matrices give 48 floats, uploaded as one array at this location.
            float[] arr = new float[val.Length * 16];
            for (int i = 0; i < val.Length; ++i)
                val[i].ToArray().CopyTo(arr, i * 16);
            GL.UniformMatrix4fv((int)idx, (uint)(val.Length), 0, arr);

        }

        public void DispatchCompute(uint gx, uint gy, uint gz)
        {
            // Runs the currently bound program, so Bind first; the three counts are work groups
            // per axis.
            GL.DispatchCompute(gx, gy, gz);
        }

        protected override void AcquireResources()
        {
            _program = GL.CreateProgram();
            foreach (ShaderStage ss in _stages)
            {
                ss.Acquire();
                GL.AttachShader(_program, ss.shader);
            }
            Link();
        }

        protected override void DisposeResources()
        {
            GL.DeleteProgram(_program);
            foreach (ShaderStage ss in _stages)
            {
                ss.Dispose();
            }
        }
    }

    /// <summary>
    /// One compiled GL shader stage; the Shader that holds it acquires it, attaches it and later
    /// disposes it.
    /// </summary>
    public class ShaderStage : BaseDisposable
    {
        /// <summary>
        /// The GL shader handle, valid after acquisition; Shader reads it to attach the stage.
        /// </summary>
        public uint shader;
        ShaderType _type;
        string _source;

        public ShaderStage(string name, ShaderType type, string source) : base(name)
        {
            _type = type;
            _source = source;
        }

        string GetShaderInfolog()
        {
            uint outlength = 0;
            uint[] infologlength = new uint[1];
            GL.GetShaderiv(shader, ShaderParameter.InfoLogLength, infologlength);
            // Same buffer sizing rule as the program log: 4096 bytes when GL reports 0.
            byte[] outlog = infologlength[0] > 0 ? new byte[infologlength[0]] : new byte[4096];
            GL.GetShaderInfoLog(shader, (uint)outlog.Length, out outlength, outlog);
            return Encoding.ASCII.GetString(outlog, 0, (int)outlength);
        }

        void Compile()
        {
            string[] strcode = new string[] { _source };
            GL.ShaderSource(shader, 1, strcode, 0);
            GL.CompileShader(shader);
            uint[] compileresult = new uint[1];
            GL.GetShaderiv(shader, ShaderParameter.CompileStatus, compileresult);
            if (compileresult[0] == 0x00)
            {
                string infolog = GetShaderInfolog();
                // The shader object is deleted before throwing, so a failed stage leaves its
                // handle invalid.
                GL.DeleteShader(shader);
                throw new InvalidOperationException(string.Format("HoboLib.Gpu.Shader: error compiling shader '{0}':\n{1}", Name, infolog));
            }
        }

        protected override void AcquireResources()
        {
            shader = GL.CreateShader(_type);
            Compile();
        }

        protected override void DisposeResources()
        {
            GL.DeleteShader(shader);
        }
    }
}
