/*
 * Base for full-screen filters that draw ColorTexture through a shader into OutputFrameBuffer. A
 * subclass fills _vertex_source and _fragment_source before acquisition, because AcquireResources
 * compiles them into the shader and builds the quad. Apply sizes the viewport to the output and
 * binds the texture to unit 0. It then sets the common uniforms and calls the DoApply hook before
 * drawing the quad. Afterwards it restores the earlier viewport and framebuffer.
 */
using OpenGL;

using Syvidor.Demo.HoboLib.Gpu;

using Syvidor.Daltavia.Stubble;

namespace Syvidor.Demo.HoboLib.Filters
{
	public class BaseFilter : BaseDisposable
	{
		Quad _quad;

		public Texture2D ColorTexture { get; set; }
		public FrameBuffer OutputFrameBuffer { get; set; }

		protected Shader _shader;
		protected string _vertex_source;
		protected string _fragment_source;

		/// <summary>
		/// Quad positions in the -1..1 range go straight to clip space and become uv = pos*0.5+0.5;
		/// for example, corner (-1,-1) gets uv (0,0) and (1,1) gets uv (1,1).
		/// </summary>
		protected static string _passthrough_vertex_source = @"#version 430 core
layout(location=0) in vec3 pos;
out vec2 uv;
void main() {
    uv = pos.xy*0.5 + 0.5;
    gl_Position = vec4(pos, 1.0);
}";

		public BaseFilter(string name) : base( name )
		{
		}

		public void Apply()
		{
			var vp = new ViewportSaver();

			OutputFrameBuffer.Bind();
			GL.Viewport(0, 0, OutputFrameBuffer.Width, OutputFrameBuffer.Height);

			ColorTexture.Bind(0);
			_shader.Bind();
			_shader.SetUniformI(UniformID.ColorSampler, 0);
			_shader.SetUniformI(UniformID.ViewportWidth, OutputFrameBuffer.Width);
			_shader.SetUniformI(UniformID.ViewportHeight, OutputFrameBuffer.Height);

			// The shader is already bound here, so overrides can set their own uniforms before the
			// quad is drawn.
			DoApply();

			_quad.Bind();
			_quad.Render();

			vp.Restore();
		}

		protected virtual void DoApply()
		{
		}

		protected override void AcquireResources()
		{
			_quad = new Quad(Name + " quad");
			_quad.Acquire();

			_shader = new Shader(Name + " shader");
			_shader.Attach(new ShaderStage(Name + " vert", ShaderType.VertexShader, _vertex_source));
			_shader.Attach(new ShaderStage(Name + " frag", ShaderType.FragmentShader, _fragment_source));
			_shader.Acquire();
		}

		protected override void DisposeResources()
		{
			_shader.Dispose();
			_quad.Dispose();
		}
	}
}
