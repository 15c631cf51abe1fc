/*
 * Renders scene depth into all six faces of a cube-map texture in a single pass. Capture binds the
 * framebuffer, sets a square viewport of the current resolution, clears depth, and uploads one
 * projection plus all six view matrices to the shader before calling the geometry delegate. The
 * previous viewport and draw framebuffer are then restored. SetResolution reallocates the depth
 * cube map and reattaches it to the framebuffer. AcquireResources acquires both GPU objects and
 * then applies the resolution, so it must run before Capture.
 */
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Gpu;
using OpenGL;


namespace Syvidor.Demo.HoboLib
{
	public class CubeMapDepthCapture : BaseDisposable
	{
		FrameBuffer           _depthfbo;

		public TextureCubeMap DepthTexture { get { return _depthtex; } }
		TextureCubeMap        _depthtex;

		/// <summary>
		/// A 90-degree field of view with aspect 1 makes each face's frustum cover exactly one cube
		/// face; depth is kept between 1 and 2000 units.
		/// </summary>
		Mat4                  _prjmat  = Mat4.Perspective(90.0f, 1.0f, 1.0f, 2000.0f);
		/// <summary>
		/// All six cameras sit at the origin and are listed in +X, -X, +Y, -Y, +Z, -Z order, which
		/// is the order of the standard cube-map faces.
		/// </summary>
		internal static readonly Mat4[] _viewmats = new Mat4[]{
				// right
				Mat4.LookAt( Vec3.Zero(), new Vec3( 1,  0,  0), new Vec3( 0, -1,  0) ),
				// left
				Mat4.LookAt( Vec3.Zero(), new Vec3(-1,  0,  0), new Vec3( 0, -1,  0) ),
				// top
				Mat4.LookAt( Vec3.Zero(), new Vec3( 0,  1,  0), new Vec3( 0,  0,  1) ),
				// bottom
				Mat4.LookAt( Vec3.Zero(), new Vec3( 0, -1,  0), new Vec3( 0,  0, -1) ),
				// near
				Mat4.LookAt( Vec3.Zero(), new Vec3( 0,  0,  1), new Vec3( 0, -1,  0) ),
				// far
				Mat4.LookAt( Vec3.Zero(), new Vec3( 0,  0, -1), new Vec3( 0, -1,  0) )
		};

		int                   _resolution = 128;

		public CubeMapDepthCapture( string name ) : base( name )
		{
			_depthfbo = new FrameBuffer( Name + " depthfbo" );
			_depthtex = new TextureCubeMap( Name + " depthtex" );
		}

		public void Capture( Shader shader, RenderGeometryDelegate RenderGeometry )
		{
			var vp = new ViewportSaver();

			_depthfbo.Bind();
			// The viewport uses _resolution, so it matches the texture only after SetResolution
			// has allocated the texture at that size.
			GL.Viewport( 0, 0, _resolution, _resolution );
			GL.Clear( ClearBufferMask.DepthBufferBit );

			shader.Bind();
			shader.SetUniformM( UniformID.ProjectionMatrix, _prjmat  );
			shader.SetUniformM( UniformID.ViewMatrixArray,  _viewmats );

			RenderGeometry( shader, false );

			vp.Restore();
		}

		public delegate void RenderDelegate( Shader shader );

		/// <summary>
		/// This binds the framebuffer, so it needs both objects acquired; calling it later resizes
		/// the capture.
		/// </summary>
		public void SetResolution( int res )
		{
			_resolution = res;

			// This allocates a res x res depth image for every face.
			_depthtex.SetEmptyDepth( _resolution, _resolution );

			_depthfbo.ClearDimensions();
			_depthfbo.Bind();
			_depthfbo.AttachDepthCubeMap( _depthtex );
			_depthfbo.Link();
		}

		protected override void AcquireResources()
		{
			_depthfbo.Acquire();
			_depthtex.Acquire();

			SetResolution( _resolution );
		}

		protected override void DisposeResources()
		{
			_depthfbo.Dispose();
			_depthtex.Dispose();
		}
	}
}
