/*
 * Pairs one texture with blackpoint, whitepoint and scale values, and acquires and disposes that
 * texture along with itself.
 */
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib {
	public class Sampler : BaseDisposable {
		public float Blackpoint;
		public float Whitepoint = 1f;
		public float Scale = 1f;
		
		public Texture2D Map;
		
		public Sampler (string name) : base (name) {
			
		}

		/// <summary>
		/// Checks AssertAcquired first. A null Map binds nothing to the unit.
		/// </summary>
		public void Bind (int unit) {
			this.AssertAcquired ();
			this.Map?.Bind (unit);
		}
		
		protected override void AcquireResources () {
			this.Map?.Acquire ();
		}
		
		protected override void DisposeResources () {
			this.Map?.Dispose ();
		}
	}
}
