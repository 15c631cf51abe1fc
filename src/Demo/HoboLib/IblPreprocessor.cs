using System.Collections.Generic;
using OpenGL;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Math;

namespace Syvidor.Demo.HoboLib
{
    /// <summary>
    /// Turns a sky's equirectangular image into the image-based lighting inputs: an environment
    /// cube map (512, with mipmaps), an irradiance cube map (32), a prefiltered cube map (128, 5 mip
    /// levels for roughness 0, 0.25, .. 1) and a 2D BRDF table (512, RG).
    ///
    /// Programs of HoboLib/Shaders/ibl_preprocess.shd, locations from UniformID, colour output at
    /// location 0:
    /// - "equirect_to_cube", "irradiance", "prefilter": draw the unit Cube (attribute 0, vec3 -1..1)
    ///   once into a layered cube map target. A geometry stage emits each triangle to the six
    ///   faces (gl_Layer 0..5 = +X, -X, +Y, -Y, +Z, -Z) at ProjectionMatrix *
    ///   ViewMatrixArray[face] * vec4(pos, 1); the direction to shade is normalize(pos).
    ///   EnvironmentMap is the source on unit 0.
    ///   - "equirect_to_cube": EnvironmentMap is the sampler2D equirectangular image (row v = 0 is
    ///     the top, +Y); writes its RGB radiance in that direction.
    ///   - "irradiance": EnvironmentMap is the samplerCube environment; writes the cosine-weighted
    ///     irradiance about that direction, divided by PI (so diffuse = albedo * irradiance).
    ///   - "prefilter": as irradiance, plus PrefilterRoughness (float) and
    ///     EnvironmentMapResolution (float, the environment's face size); writes the GGX-prefiltered
    ///     radiance with N = V = that direction. Drawn once per mip level.
    /// - "brdf": draws the Quad (attribute 0, xy -1..1), no uniforms; with uv = pos.xy * 0.5 + 0.5
    ///   writes RG = split-sum scale and bias of the GGX BRDF for NdotV = uv.x, roughness = uv.y.
    /// </summary>
    public class IblPreprocessor : BaseDisposable
    {
        const int EnvironmentSize = 512;
        const int IrradianceSize = 32;
        const int PrefilterSize = 128;
        const int PrefilterLevels = 5;
        const int BrdfSize = 512;

        static readonly Mat4 _projection = Mat4.Perspective(90f, 1f, 0.1f, 10f);

        readonly Dictionary<string, Shader> _shaders;
        FrameBuffer _framebuffer;
        Cube _cube;
        Quad _quad;

        /// <summary>
        /// Made on acquire and shared by all skies; a sky that keeps it acquires it.
        /// </summary>
        public Texture2D BrdfLut { get; private set; }

        /// <summary>
        /// The shaders must be acquired by the caller.
        /// </summary>
        public IblPreprocessor(string name, Dictionary<string, Shader> iblShaders) : base(name)
        {
            _shaders = iblShaders;
        }

        /// <summary>
        /// The returned maps are acquired; the caller disposes them.
        /// </summary>
        public TextureCubeMap CreateEnvironmentMap(Texture2D equirect)
        {
            var env = CreateCubeMap(equirect.Name + " environment", EnvironmentSize);
            equirect.Bind(0);
            RenderCube(_shaders["equirect_to_cube"], env, 0);
            // Mipmaps let the prefilter pass sample a blurrier level for wide lobes.
            env.GenerateMipMaps();
            return env;
        }

        public TextureCubeMap CreateIrradianceMap(TextureCubeMap env)
        {
            var irradiance = CreateCubeMap(env.Name + " irradiance", IrradianceSize);
            env.Bind(0);
            RenderCube(_shaders["irradiance"], irradiance, 0);
            return irradiance;
        }

        public TextureCubeMap CreatePrefilterMap(TextureCubeMap env)
        {
            var prefilter = CreateCubeMap(env.Name + " prefilter", PrefilterSize);
            // Allocates the mip chain that the passes below fill.
            prefilter.GenerateMipMaps();
            env.Bind(0);
            var shader = _shaders["prefilter"];
            for (int level = 0; level < PrefilterLevels; ++level)
            {
                shader.Bind();
                shader.SetUniformF(UniformID.EnvironmentMapResolution, env.Width);
                shader.SetUniformF(UniformID.PrefilterRoughness, level / (float)(PrefilterLevels - 1));
                RenderCube(shader, prefilter, level);
            }
            return prefilter;
        }

        static TextureCubeMap CreateCubeMap(string name, int size)
        {
            var texture = new TextureCubeMap(name);
            texture.Acquire();
            texture.SetEmptyFloat(size, size);
            return texture;
        }

        /// <summary>
        /// Draws the cube with the shader into all six faces of one mip level of the target.
        /// </summary>
        void RenderCube(Shader shader, TextureCubeMap target, int level)
        {
            var vp = new ViewportSaver();

            _framebuffer.ClearDimensions();
            _framebuffer.Bind();
            _framebuffer.AttachColorCubeMap(0, target, level);
            _framebuffer.Link();
            GL.Viewport(0, 0, target.Width >> level, target.Height >> level);

            shader.Bind();
            shader.SetUniformI(UniformID.EnvironmentMap, 0);
            shader.SetUniformM(UniformID.ProjectionMatrix, _projection);
            // The cube map face views of CubeMapDepthCapture.
            shader.SetUniformM(UniformID.ViewMatrixArray, CubeMapDepthCapture._viewmats);
            _cube.Bind();
            _cube.Render();

            vp.Restore();
        }

        void RenderBrdfLut()
        {
            var vp = new ViewportSaver();

            _framebuffer.ClearDimensions();
            _framebuffer.Bind();
            _framebuffer.AttachColor(0, BrdfLut);
            _framebuffer.Link();
            GL.Viewport(0, 0, BrdfSize, BrdfSize);

            _shaders["brdf"].Bind();
            _quad.Bind();
            _quad.Render();

            vp.Restore();
        }

        protected override void AcquireResources()
        {
            _framebuffer = new FrameBuffer(Name + " framebuffer");
            _framebuffer.Acquire();
            _cube = new Cube(Name + " cube");
            _cube.Acquire();
            _quad = new Quad(Name + " quad");
            _quad.Acquire();

            BrdfLut = new Texture2D(Name + " brdf", TextureWrapMode.ClampToEdge);
            BrdfLut.Acquire();
            BrdfLut.SetEmptyFloatRG(BrdfSize, BrdfSize);
            RenderBrdfLut();
        }

        protected override void DisposeResources()
        {
            BrdfLut.Dispose();
            _quad.Dispose();
            _cube.Dispose();
            _framebuffer.Dispose();
        }
    }
}
