using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib {
	public class Cube : Geometry {
		public Cube (string name) : base (name) {
			
		}
		
		protected override void AcquireResources () {
			const float n = - 1f;
			const float p = + 1f;
			// 36 vertices of the cube from -1 to 1 on each axis, two triangles per face, wound
			// counter-clockwise as seen from inside. The skybox and the cube map passes draw it
			// around the camera.
			var vertices = new float[] {
				// +x
				p,n,n,  p,n,p,  p,p,p,
				p,n,n,  p,p,p,  p,p,n,
				// -x
				n,n,p,  n,n,n,  n,p,n,
				n,n,p,  n,p,n,  n,p,p,
				// +y
				n,p,n,  p,p,n,  p,p,p,
				n,p,n,  p,p,p,  n,p,p,
				// -y
				n,n,p,  p,n,p,  p,n,n,
				n,n,p,  p,n,n,  n,n,n,
				// +z
				p,n,p,  n,n,p,  n,p,p,
				p,n,p,  n,p,p,  p,p,p,
				// -z
				n,n,n,  p,n,n,  p,p,n,
				n,n,n,  p,p,n,  n,p,n
			};
			var vb = new DataBuffer (
				this.Name +  " vertices", 
				OpenGL.VertexBufferObject.ArrayBuffer, 3, vertices
			);
			this.AddVertexBuffer (0, vb);
			base.AcquireResources ();
		}
	}
}
