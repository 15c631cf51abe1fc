/*
 * Defines a surface material as scalar or color factors plus optional texture samplers, and binds
 * them to a shader for one draw. Bind needs every sampler it uses to be set, and
 * SetDefaultTextures fills any missing ones with neutral textures. The material acquires and
 * disposes its samplers, skipping null ones. Scene keeps texture units 5 to 7 for its IBL maps.
 */
using System;

using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib {
	public class Material : BaseDisposable {
		public Sampler MapKa;
		public Sampler MapKd;
		public Sampler MapKe;
		
		public float Pr;
		public Sampler MapPr;
		
		public float Pm;
		public Sampler MapPm;
		
		public Sampler MapD;
		public Sampler Norm;
		public Sampler Bump;
		
		public float Ka = 1f;
		public Vec3 Kd = new Vec3 (1f);
		public Vec3 Ke = new Vec3 (0f);
		
		public Material (string name) : base (name) {
			
		}
		
		/// <summary>
		/// Binds the sampler's texture to unit tu and points the shader's uniform at that unit. A
		/// null sampler throws instead of leaving the uniform on a stale unit.
		/// </summary>
		private void SetSampler (Shader shader, UniformID id, int tu, Sampler smp) {
			if (smp == null) throw new InvalidOperationException ("HoboLib.Material: sampler not set");
			smp.Bind (tu);
			shader.SetUniformI (id, tu);
		}

		/// <summary>
		/// Uses units 0 to 4 and 8. MapD and Bump are not bound here.
		/// </summary>
		public void Bind (Shader shader) {
			shader.SetUniformF3 (UniformID.Kd, this.Kd);
			this.SetSampler (shader, UniformID.KdMap, 0, this.MapKd);
			
			shader.SetUniformF (UniformID.Ka, this.Ka);
			this.SetSampler (shader, UniformID.KaMap, 1, this.MapKa);
			
			shader.SetUniformF (UniformID.Pm, this.Pm);
			this.SetSampler (shader, UniformID.PmMap, 2, this.MapPm);
			
			shader.SetUniformF (UniformID.Pr, this.Pr);
			this.SetSampler (shader, UniformID.PrMap, 3, this.MapPr);
			
			this.SetSampler (shader, UniformID.NormMap, 4, this.Norm);
			
			shader.SetUniformF3 (UniformID.Ke, this.Ke);
			this.SetSampler (shader, UniformID.KeMap, 8, this.MapKe);
		}
		
		/// <summary>
		/// Only null slots are filled: white for Kd, Ka, Pr and Pm, black for emission, and the up
		/// texture for normals. MapD and Bump stay unset.
		/// </summary>
		public void SetDefaultTextures (Texture2D white, Texture2D up, Texture2D black) {
			if (this.MapKd == null) {
				this.MapKd = new Sampler (this.Name + " Kd");
				this.MapKd.Map = white;
			}
			if (this.MapKa == null) {
				this.MapKa = new Sampler (this.Name + " Ka");
				this.MapKa.Map = white;
			}
			if (this.MapKe == null) {
				this.MapKe = new Sampler (this.Name + " Ke");
				this.MapKe.Map = black;
			}
			if (this.MapPr == null) {
				this.MapPr = new Sampler (this.Name + " Pr");
				this.MapPr.Map = white;
			}
			if (this.MapPm == null) {
				this.MapPm = new Sampler (this.Name + " Pm");
				this.MapPm.Map = white;
			}
			if (this.Norm == null) {
				this.Norm = new Sampler (this.Name + " Norm");
				this.Norm.Map = up;
			}
		}
		
		protected override void AcquireResources () {
			this.MapKa?.Acquire ();
			this.MapKd?.Acquire ();
			this.MapKe?.Acquire ();
			this.MapPr?.Acquire ();
			this.MapPm?.Acquire ();
			this.MapD?.Acquire ();
			this.Norm?.Acquire ();
			this.Bump?.Acquire ();
		}
		
		protected override void DisposeResources () {
			this.MapKa?.Dispose ();
			this.MapKd?.Dispose ();
			this.MapKe?.Dispose ();
			this.MapPr?.Dispose ();
			this.MapPm?.Dispose ();
			this.MapD?.Dispose ();
			this.Norm?.Dispose ();
			this.Bump?.Dispose ();
		}
	}
}
