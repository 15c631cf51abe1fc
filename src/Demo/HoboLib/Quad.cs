/*
 * Builds a quad covering -1 to 1 in x and y at z = 0, as two triangles of 3-float positions, in a
 * single vertex buffer on slot 0.
 */
using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib {
	public class Quad : Geometry {
		public Quad (string name) : base (name) {
			
		}
		
		protected override void AcquireResources () {
			const float z = 0f;
			const float n = - 1f;
			const float p = + 1f;
			var vertices = new float[] {
				n,n,z,
				n,p,z,
				p,p,z,
				
				n,n,z,
				p,p,z,
				p,n,z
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
