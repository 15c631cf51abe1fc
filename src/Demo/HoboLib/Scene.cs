/*
 * Holds a scene's objects, materials and animation takes, and renders them with deferred shading
 * into a caller's framebuffer. AcquireResources acquires everything, links children to parents and
 * assigns fixed sampler units. Animate is called separately. Each Render call reallocates the
 * offscreen textures when the target size changes and uploads per-object matrices to storage
 * buffers. It then draws geometry into a four-target G-buffer, copies its color into an
 * accumulation buffer, adds omni lights with optional cube shadows and blits the result to the
 * target. The object hierarchy is flattened into a draw list on every geometry pass so that
 * instances can be drawn.
 */
using System;
using System.Collections.Generic;

using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Anim;
using Syvidor.Demo.HoboLib.Objects;

using OpenGL;

namespace Syvidor.Demo.HoboLib {
	public class Scene : BaseDisposable, ISuspendable {
		SkyObject _sky;
		Camera _camera;
		StageObject _stage;

		/// <summary>
		/// Holds every Light passed to AddObject. RenderLights draws only the omni ones.
		/// </summary>
		readonly List<Light> _lights = new List<Light> ();
		readonly List<RenderPolygon> _renderPolygons = new List<RenderPolygon> ();

		/// <summary>
		/// Objects in insertion order. An object's index here is what ParentId, InstanceId, the
		/// stage's CameraId and SkyId, and the ObjectID uniform refer to.
		/// </summary>
		readonly List<NullObject> _objects = new List<NullObject> ();
		/// <summary>
		/// Keeps only the first object added under each name. Later objects with the same name are
		/// reachable by index only.
		/// </summary>
		readonly Dictionary<string, NullObject> _mapNameToObject = new Dictionary<string, NullObject> ();
		readonly List<Material> _materials = new List<Material> ();
		readonly Dictionary<string, Material> _mapNameToMaterial = new Dictionary<string, Material> ();
		readonly Dictionary<string, Take> _mapNameToTake = new Dictionary<string, Take> ();
		readonly Dictionary<int, Take> _mapIdToTake = new Dictionary<int, Take> ();

		int _width;
		int _height;
		
		/// <summary>
		/// CPU copies of the per-object data and their storage buffers. The arrays are sized once,
		/// from the object count at their first use, with 16 floats per object for each matrix
		/// array.
		/// </summary>
		float[] _transforms;
		DataBuffer _transforms_buf;
		DataBuffer _localmats_buf;
		
		float[] _worldmats;
		DataBuffer _worldmats_buf;

		float[] _jointmats;
		DataBuffer _jointmats_buf;

		/// <summary>
		/// One flattened draw. Matrix already includes the instancing prefix, and Index is the
		/// object's position in _objects.
		/// </summary>
		private struct RenderPolygon {
			public Mat4 Matrix;
			public Mat4 PrefixMatrix;
			public PolygonObject Polygon;
			public int Index;
		}
		
		Cube _cube;
		Quad _quad;
		Sphere _sphere;
		Cone _cone;
		
		/// <summary>
		/// Offscreen targets sized by UpdateBuffers: a depth texture, four G-buffer color targets,
		/// and colortex2 for light accumulation.
		/// </summary>
		Texture2D _depthtex;
		Texture2D _colortex1;
		Texture2D _colortex2;
		Texture2D _normaltex;
		Texture2D _albedotex;
		Texture2D _mraotex;
		
		FrameBuffer _gbuffer;
		FrameBuffer _ebuffer;
		
		CubeMapDepthCapture _cubeDepthCapture;
		
		readonly Dictionary<string, Shader> _shaders;
		readonly Dictionary<string, Shader> _iblshaders;

		/// <summary>
		/// The caller's target from the latest Render call. UpdateBuffers and RenderLights bind it
		/// again when they finish.
		/// </summary>
		FrameBuffer _framebuffer;

		public SkyObject ActiveSky {
			get { return _sky; }
		}
		
		public Camera ActiveCamera {
			get { return _camera; }
			set { _camera = value; }
		}
		
		public bool KaiserFix { get; set; }

		public Texture2D DepthTex {
			get { return _depthtex; }
		}

		public Scene (string name, Dictionary<string, Shader> shaders, Dictionary<string, Shader> iblshaders) : base (name) {
			_transforms_buf = new DataBuffer (this.Name + " tranforms", VertexBufferObject.ShaderStorageBuffer);
			_localmats_buf = new DataBuffer (this.Name + " localdmats", VertexBufferObject.ShaderStorageBuffer);
			_worldmats_buf = new DataBuffer (this.Name + " worldmats", VertexBufferObject.ShaderStorageBuffer);
			_jointmats_buf = new DataBuffer(this.Name + " jointmats", VertexBufferObject.ShaderStorageBuffer);
			
			_shaders = shaders;
			_iblshaders = iblshaders;
			
			_cube = new Cube (this.Name + " cube");
			_quad = new Quad (this.Name + " quad");
			_sphere = new Sphere (this.Name + " sphere");
			_cone = new Cone (this.Name + " cone");
			
			_depthtex = new Texture2D (this.Name + " depthtex");
			_colortex1 = new Texture2D (this.Name + " colortex1");
			_colortex2 = new Texture2D (this.Name + " colortex2");
			_normaltex = new Texture2D (this.Name + " normaltex");
			_albedotex = new Texture2D (this.Name + " albedotex");
			_mraotex = new Texture2D (this.Name + " mraotex");
			
			_gbuffer = new FrameBuffer(this.Name + " gbuffer");
			_ebuffer = new FrameBuffer(this.Name + " ebuffer");

			_cubeDepthCapture = new CubeMapDepthCapture(this.Name + " cubedepthcap");
		}

		public void ResetTakeWeights () {
			foreach (var pair in _mapIdToTake) pair.Value.Weight = 0f;
		}

		public int GetNumTakes () { return _mapIdToTake.Count; }

		/// <summary>
		/// Returns null for an unknown name instead of throwing. The id overload below does the
		/// same.
		/// </summary>
		public Take GetTake (string name) {
			Take take;
			if (!this._mapNameToTake.TryGetValue (name, out take)) return null;
			return take;
		}
		
		public Take GetTake (int id) {
			Take take;
			if (!this._mapIdToTake.TryGetValue (id, out take)) return null;
			return take;
		}

		public NullObject GetObject (string name) {
			NullObject obj;
			if (!this._mapNameToObject.TryGetValue (name, out obj)) return null;
			return obj;
		}
		
		/// <summary>
		/// Unlike the name lookup, this indexes the list directly, so an index outside 0 to Count-1
		/// throws.
		/// </summary>
		public NullObject GetObject (int index) {
			return this._objects [index];
		}

		public Material GetMaterial (string name) {
			Material mat;
			if (!this._mapNameToMaterial.TryGetValue (name, out mat)) return null;
			return mat;
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate name or id.
		/// </summary>
		public void AddTake (Take take) {
			this._mapNameToTake.Add (take.Name, take);
			this._mapIdToTake.Add (take.Id, take);
		}

		/// <summary>
		/// Returns the new object's index. The first Camera, SkyObject and StageObject added become
		/// the active ones, until the stage's ids override them in Animate.
		/// </summary>
		public int AddObject (NullObject obj) {
			this._objects.Add (obj);
			if (!this._mapNameToObject.ContainsKey (obj.Name)) this._mapNameToObject.Add (obj.Name, obj);
			
			if (this._camera == null && obj is Camera) this._camera = obj as Camera;
			
			if (this._sky == null && obj is SkyObject) this._sky = obj as SkyObject;
			
			if (this._stage == null && obj is StageObject) this._stage = obj as StageObject;
			
			if (obj is Light) this._lights.Add (obj as Light);
			
			return this._objects.Count - 1;
		}

		/// <summary>
		/// Returns the material's index. A duplicate name throws from Dictionary.Add after the list
		/// has already grown.
		/// </summary>
		public int AddMaterial (Material mat) {
			this._materials.Add (mat);
			this._mapNameToMaterial.Add (mat.Name, mat);
			return this._materials.Count - 1;
		}

		/// <summary>
		/// Take 0 is animated with true on every call, whatever its weight. Any other take runs
		/// only at nonzero weight, and just the first of those gets true. Example: takes 0, 1
		/// (weight 0) and 2 (weight 0.5), enumerated in that order: 0 gets true, 1 is skipped and 2
		/// gets true.
		/// </summary>
		public void Animate () {
			bool isfirst = true;
			foreach (var pair in this._mapIdToTake) {
				if (pair.Key == 0) {
					// first take sets the root object transforms
					pair.Value.Animate (true);
				} else {
					if (pair.Value.Weight == 0f) continue;
					pair.Value.Animate (isfirst);
					isfirst = false;
				}
			}

			// Non-negative stage ids select the camera and sky by object index. An object of the
			// wrong type there yields null.
			if (this._stage != null) {
				if (this._stage.CameraId >= 0) this._camera = this._objects [this._stage.CameraId] as Camera;
				if (this._stage.SkyId >= 0) this._sky = this._objects [this._stage.SkyId] as SkyObject;
			}
		}
		
		void ApplyMaterial (Shader shader, PolygonObject obj) {
			var mat = obj.Material;
			if (mat != null) {
				mat.Bind (shader);
			} else {
				throw new InvalidOperationException (string.Format ("HoboLib.HoboScene: cannot render object '{0}' without material", obj.Name));
			}
		}

		void RenderObj (Shader shader, PolygonObject obj, bool applyMaterials) {
			if (applyMaterials) this.ApplyMaterial (shader, obj);
			shader.SetUniformI (UniformID.HasWeights, obj.HasWeights ? 1 : 0);
			shader.SetUniformI (UniformID.KaiserFix, this.KaiserFix ? 1 : 0);
			obj.Mesh.Bind ();
			obj.Mesh.Render ();
		}

		/// <summary>
		/// Processes objects in list order, so a parent must sit at a lower index than its children
		/// for its global matrix to be current. A child is visible only if both it and its parent
		/// are. Object i's matrix goes to offset i*16 of _worldmats; for example, object 2 fills
		/// floats 32 to 47.
		/// </summary>
		void UpdateWorldMatrices () {
			if (_worldmats == null) {
				_worldmats = new float[_objects.Count * 16];
				_transforms = new float[_objects.Count * (int)ObjectParameters.Count];
				_worldmats_buf.SetEmptyFloats (4, _objects.Count * 16);
				_localmats_buf.SetEmptyFloats(4, _objects.Count * 16);
			}
			
			for (int i = 0; i < _objects.Count; i++) {
				var obj = _objects [i];
				var gmat = obj.LocalMatrix;
				var pid = obj.ParentId;
				bool isvisible = obj.Visible;
				
				if (pid >= 0) {
					var p = _objects [pid];
					gmat = (p.GlobalMatrix * gmat);

					isvisible = (isvisible && p.GlobalVisible);
				}
				
				obj.GlobalMatrix = gmat;
				obj.GlobalVisible = isvisible;
				
				gmat.ToArray ().CopyTo (_worldmats, i * 16);
				_objects [i].CopyParametersTo (_transforms);
			}
			
			_transforms_buf.SetFloats (3, _transforms);
			_transforms_buf.BindToBlock (BufferBindPoint.ObjectBlock);
			_localmats_buf.BindToBlock(BufferBindPoint.ObjectMatrixBlock);
			_worldmats_buf.SetFloats (4, _worldmats);
			_worldmats_buf.BindToBlock (BufferBindPoint.ObjectMatrixBlock2);
		}

		/// <summary>
		/// Gathered only on the first call, with 16 floats per object and zeros for non-joint
		/// objects (a joint at index 3 fills floats 48 to 63). Later calls only rebind the buffer.
		/// </summary>
		void UpdateJointMatrices() {
			if (_jointmats == null) {
				_jointmats = new float[_objects.Count * 16];
				for (int i = 0; i < this._objects.Count; i++) {
					if (_objects[i] is JointObject) {
						Mat4 jmat = (_objects[i] as JointObject).JointMatrix;
						float[] jmatarr = jmat.ToArray();
						for (int n = 0; n < jmatarr.Length; n++) _jointmats[i * 16 + n] = jmatarr[n];
					}
				}
				_jointmats_buf.SetFloats(4, _jointmats);
			}
			_jointmats_buf.BindToBlock(BufferBindPoint.ObjectMatrixBlock3);
		}

		/// <summary>
		/// Runs each SkyObject's IBL preprocessing with a temporary preprocessor, which the using
		/// block disposes afterwards.
		/// </summary>
		void PreprocessIBL () {
			using (var preprocessor = new IblPreprocessor (this.Name + " iblpreproc", _iblshaders)) {
				preprocessor.Acquire ();
				foreach (var obj in _objects) {
					if (obj is SkyObject) (obj as SkyObject).PreprocessIBL (preprocessor);
				}
			}
		}

		/// <summary>
		/// Assigns fixed texture units. Material.Bind takes 0 to 4 and 8, so the PBR shader's IBL
		/// maps use 5 to 7, matching BindIBL (5, 6, 7) in Render. The omni shader's 0 to 3 match
		/// the G-buffer binds in RenderLights.
		/// </summary>
		void PrepareRender () {
			this.PreprocessIBL ();
			
			var bgshader = this._shaders["background"];
			var pbrshader = this._shaders["pbr"];
			var blitshader = this._shaders["blit"];
			var omnishader = this._shaders["omni_light"];
			
			pbrshader.Bind ();
			pbrshader.SetUniformI (UniformID.IrradianceMap, 5);
			pbrshader.SetUniformI (UniformID.PrefilterMap, 6);
			pbrshader.SetUniformI (UniformID.BrdfLutMap, 7);
			
			bgshader.Bind ();
			bgshader.SetUniformI (UniformID.EnvironmentMap, 0);
			
			blitshader.Bind ();
			blitshader.SetUniformI (UniformID.ColorSampler, 0);
			
			omnishader.Bind ();
			omnishader.SetUniformI (UniformID.AlbedoMap, 0);
			omnishader.SetUniformI (UniformID.NormalMap, 1);
			omnishader.SetUniformI (UniformID.MetallicRoughnessAOMap, 2);
			omnishader.SetUniformI (UniformID.DepthMap, 3);
		}
		
		/// <summary>
		/// Reallocates every offscreen texture at _width × _height and reattaches them: color,
		/// normal, albedo and MRAO on G-buffer attachments 0 to 3, and colortex2 alone on _ebuffer.
		/// Finishes by binding _framebuffer.
		/// </summary>
		void UpdateBuffers () {
			this._depthtex.SetEmptyDepth (this._width, this._height);
			this._colortex1.SetEmptyFloatRGB (this._width, this._height);
			this._colortex2.SetEmptyFloatRGB (this._width, this._height);
			this._normaltex.SetEmptyFloatRGB (this._width, this._height);
			this._albedotex.SetEmptyFloatRGB (this._width, this._height);
			this._mraotex.SetEmptyFloatRGB (this._width, this._height);
			
			this._gbuffer.ClearDimensions ();
			this._gbuffer.Bind ();
			this._gbuffer.AttachDepth (this._depthtex);
			this._gbuffer.AttachColor (0, this._colortex1);
			this._gbuffer.AttachColor (1, this._normaltex);
			this._gbuffer.AttachColor (2, this._albedotex);
			this._gbuffer.AttachColor (3, this._mraotex);
			this._gbuffer.Link ();
			
			this._ebuffer.ClearDimensions ();
			this._ebuffer.Bind ();
			this._ebuffer.AttachColor (0, this._colortex2);
			this._ebuffer.Link ();
			
			this._framebuffer.Bind ();
		}

		/// <summary>
		/// Shrinks the offscreen textures to 16×16. The next Render at a different size detects the
		/// mismatch and reallocates them at full size.
		/// </summary>
		public void Suspend() {
			this._width = 16;
			this._height = 16;
			this.UpdateBuffers();
		}

		/// <summary>
		/// Adds each omni light into _ebuffer with additive blending (One, One) and depth test off.
		/// It draws the sphere mesh once per light, with the G-buffer textures on units 0 to 3.
		/// </summary>
		void RenderLights () {
			var omnishader = this._shaders["omni_light"];
			var omnishadowshader = this._shaders["shadow_cube"];
			
			GL.Disable (EnableCap.DepthTest);
			GL.BlendFunc (BlendCap.One, BlendCap.One);
			
			omnishader.Bind ();
			
			// The camera's global matrix is passed as the inverse view matrix, since the view
			// matrix is its inverse.
			omnishader.SetUniformM (UniformID.InverseProjectionMatrix, this.ActiveCamera.ProjectionMatrix.Inverse ());
			omnishader.SetUniformM (UniformID.InverseViewMatrix, this.ActiveCamera.GlobalMatrix);
			omnishader.SetUniformF3 (UniformID.CameraPosition, this.ActiveCamera.GlobalMatrix.Translation);
			
			omnishader.SetUniformM (UniformID.PrefixMatrix, Mat4.Identity ());
			
			_ebuffer.Bind();
			
			foreach (Light obj in this._lights) {
				if (obj.LightType != LightType.Omni) continue;
				
				// For shadow casters, RenderGeometry and the shadow shader are handed to the cube
				// depth capture at the light's resolution. Depth test is on only during the
				// capture, and _ebuffer is bound again afterwards.
				if (obj.CastShadow) {
					this._cubeDepthCapture.SetResolution (obj.ShadowMapResolution);

					//prepare buffer
					GL.Enable (EnableCap.DepthTest);
					omnishadowshader.Bind ();
					omnishadowshader.SetUniformF3 (UniformID.LightPosition, obj.GlobalMatrix.Translation);
					omnishadowshader.SetUniformF (UniformID.LightRadius, obj.Radius);
					this._cubeDepthCapture.Capture (omnishadowshader, this.RenderGeometry);
					
					GL.Disable (EnableCap.DepthTest);
					this._ebuffer.Bind ();
				}
				GL.Enable (EnableCap.Blend);
				GL.Enable (EnableCap.CullFace);
				
				omnishader.Bind ();
				omnishader.SetUniformM (UniformID.ProjectionMatrix, this._camera.ProjectionMatrix);
				omnishader.SetUniformM (UniformID.ViewMatrix, this._camera.GlobalMatrix.Inverse ());
				omnishader.SetUniformI (UniformID.ObjectID, obj.Id);

				this._albedotex.Bind (0);
				this._normaltex.Bind (1);
				this._mraotex.Bind (2);
				this._depthtex.Bind (3);
				this._cubeDepthCapture.DepthTexture.Bind (4);
				omnishader.SetUniformI (UniformID.ShadowMap, 4);

				this._sphere.Bind ();
				this._sphere.Render ();

				GL.Disable (EnableCap.CullFace);
				GL.Disable (EnableCap.Blend);
			}
			
			this._framebuffer.Bind ();
		}

		void RenderBackground () {
			var bgshader = this._shaders["background"];
			
			bgshader.Bind ();
			bgshader.SetUniformM (UniformID.ProjectionMatrix, this.ActiveCamera.ProjectionMatrix);
			bgshader.SetUniformM (UniformID.ViewMatrix, this.ActiveCamera.GlobalMatrix.Inverse ());
			bgshader.SetUniformF3(UniformID.IblIntensity, this._sky.Material.Ke);
			this.ActiveSky.BindEnvironment (0);
			
			this._cube.Bind ();
			this._cube.Render ();
		}
		
		public void Render (FrameBuffer framebuffer, bool renderBackground = true) {
			var viewportSaver = new ViewportSaver ();
			
			this._framebuffer = framebuffer;
			
			GL.Viewport (0, 0, this._framebuffer.Width, this._framebuffer.Height);
			
			// The offscreen textures follow the target size. For example, switching from 1280×720
			// to 1920×1080 reallocates them all, and the camera aspect becomes 1920/1080 ≈ 1.78.
			if (this._framebuffer.Width != this._width || this._framebuffer.Height != this._height) {
				this._width = this._framebuffer.Width;
				this._height = this._framebuffer.Height;
				this.UpdateBuffers ();
			}
			
			float asp = (float) this._width / this._height;
			if (this._camera.Aspect != asp) this._camera.Aspect = asp;
			
			this.UpdateWorldMatrices ();
			this.UpdateJointMatrices();
			
			var blitshader = this._shaders["blit"];
			var pbrshader = this._shaders["pbr"];
			
			GL.Enable (EnableCap.TextureCubeMapSeamless);
			GL.Enable (EnableCap.DepthTest);
			GL.DepthFunc (CompareFunction.LEqual);
			
			//first pass
			// render objects into premultiply color and depth buffer (G-Buffer)
			_gbuffer.Bind ();
			// The G-buffer is cleared to light gray, then the clear color is reset to black for
			// any later clears.
			GL.ClearColor (0.95f,0.95f,0.95f,1.0f);
			GL.Clear (ClearBufferMask.DepthBufferBit | ClearBufferMask.ColorBufferBit);
			GL.ClearColor (0.0f,0.0f,0.0f,1.0f);
			
			pbrshader.Bind ();
			var cammat = _camera.GlobalMatrix;
			var camview = cammat.Inverse ();
			pbrshader.SetUniformM (UniformID.ProjectionMatrix, _camera.ProjectionMatrix);
			pbrshader.SetUniformM (UniformID.ViewMatrix, camview);
			pbrshader.SetUniformF3 (UniformID.CameraPosition, cammat.Translation);
			pbrshader.SetUniformF3 (UniformID.IblIntensity, this._sky.Material.Ke);
			
			ActiveSky.BindIBL (5, 6, 7);

			this.RenderGeometry (pbrshader, true);
			
			// The background is drawn after the geometry, with the depth test still on.
			if (renderBackground) this.RenderBackground ();
			
			//second pass
			// render lights into additive buffer
			this._framebuffer.Bind ();
			GL.Disable (EnableCap.DepthTest);
			// _colortex1 is copied into _ebuffer first, so the lights are added on top of the
			// first pass's color.
			this._ebuffer.Bind ();
			
			blitshader.Bind ();
			this._colortex1.Bind (0);
			this._quad.Bind ();
			this._quad.Render ();
			
			this.RenderLights ();

			//third pass
			// copy additive buffer to the output
			this._framebuffer.Bind ();
			blitshader.Bind ();
			this._colortex2.Bind (0);
			this._quad.Bind ();
			this._quad.Render ();
			
			viewportSaver.Restore ();
		}
		
		/// <summary>
		/// Walks _objects from startindex and stops at the first later object whose ParentId is at
		/// most parentindex, so descendants must follow their ancestor in the list. The top call
		/// passes -2, so roots (ParentId -1) never stop it. An instance recurses into its source's
		/// subtree with the prefix multiplied by the instance's global matrix times the inverse of
		/// the source's. For the source polygon itself, that product equals the instance's global
		/// matrix. Example: with source 1 under 0 and object 2 a root, the recursion from 1 draws 1
		/// and stops at 2.
		/// </summary>
		void CollectPolygonsToRender (Mat4 prefixmat, int startindex, int parentindex) {
			for (int i = startindex; i < this._objects.Count; i++) {
				NullObject obj = this._objects [i];
				if (i > startindex && obj.ParentId <= parentindex) {
					break;
				}
				// Skips objects hidden directly or through a hidden ancestor, since GlobalVisible
				// already combines both.
				if (!obj.GlobalVisible) continue;
				if (obj is InstanceObject) {
					var iobj = obj as InstanceObject;
					var inst = this._objects [iobj.InstanceId];
					Mat4 m1 = obj.GlobalMatrix;
					Mat4 m2 = inst.GlobalMatrix;
					Mat4 m3 = m2.Inverse ();
					Mat4 finalmat = m1 * m3;
					this.CollectPolygonsToRender (prefixmat * finalmat, iobj.InstanceId, inst.ParentId);
				} else if (obj is PolygonObject) {
					var pobj = obj as PolygonObject;
					this._renderPolygons.Add(new RenderPolygon {
						PrefixMatrix = prefixmat,
						Matrix = (prefixmat * pobj.GlobalMatrix), 
						Polygon = pobj,
						Index = i
					});
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the flattened list on every call, then sets the world matrix, prefix and
		/// ObjectID for each draw. ObjectID is the _objects index, matching the per-object buffers.
		/// </summary>
		public void RenderGeometry (Shader shader, bool applyMaterials) {
			shader.Bind ();
			
			_renderPolygons.Clear ();
			// need to flatten hierarchy to handle instancing
			
			CollectPolygonsToRender(Mat4.Identity (), 0, -2);
			
			foreach (var r in this._renderPolygons) {
				shader.SetUniformM (UniformID.WorldMatrix, r.Matrix);
				shader.SetUniformI (UniformID.ObjectID, r.Index);
				shader.SetUniformM (UniformID.PrefixMatrix, r.PrefixMatrix);
				this.RenderObj (shader, r.Polygon, applyMaterials);
			}
		}
		
		/// <summary>
		/// Acquires shaders, materials and objects first, registering each object as a child of its
		/// parent by index. Then come the storage buffers, meshes, textures and framebuffers.
		/// PrepareRender comes last because it binds the shaders acquired above.
		/// </summary>
		protected override void AcquireResources () {
			foreach(var pair in _shaders) pair.Value.Acquire ();
			foreach(var pair in _iblshaders) pair.Value.Acquire ();
			foreach (var mat in _materials) mat.Acquire ();
			foreach (var obj in _objects) {
				obj.Acquire ();
				if (obj.ParentId >= 0) GetObject (obj.ParentId)?.AddChild(obj);
			}
			
			_transforms_buf?.Acquire ();
			_localmats_buf?.Acquire();
			_worldmats_buf?.Acquire ();
			_jointmats_buf?.Acquire();
			
			_cube?.Acquire ();
			_quad?.Acquire ();
			_sphere?.Acquire ();
			_cone?.Acquire ();
			
			_depthtex?.Acquire ();
			_colortex1?.Acquire ();
			_colortex2?.Acquire ();
			_normaltex?.Acquire ();
			_albedotex?.Acquire ();
			_mraotex?.Acquire ();
			
			_gbuffer?.Acquire ();
			_ebuffer?.Acquire ();
			
			_cubeDepthCapture?.Acquire ();
			
			this.PrepareRender ();
		}
		
		/// <summary>
		/// Disposes the shaders in both dictionaries passed to the constructor along with the
		/// scene's own resources.
		/// </summary>
		protected override void DisposeResources () {
			foreach(var pair in _shaders) pair.Value.Dispose ();
			foreach(var pair in _iblshaders) pair.Value.Dispose ();
			foreach (var mat in _materials) mat.Dispose ();
			foreach (var obj in _objects) obj.Dispose ();
			_transforms_buf?.Dispose ();
			_localmats_buf?.Dispose();
			_worldmats_buf?.Dispose ();
			_jointmats_buf?.Dispose();
			
			_cube?.Dispose ();
			_quad?.Dispose ();
			_sphere?.Dispose ();
			_cone?.Dispose ();
		
			_depthtex?.Dispose ();
			_colortex1?.Dispose ();
			_colortex2?.Dispose ();
			_normaltex?.Dispose ();
			_albedotex?.Dispose ();
			_mraotex?.Dispose ();
			
			_gbuffer?.Dispose ();
			_ebuffer?.Dispose ();
			
			_cubeDepthCapture?.Dispose ();
		}
	}
}
