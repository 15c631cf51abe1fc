using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib.Objects
{
    /// <summary>
    /// The scene's surroundings: the material's map_Ke image, turned by PreprocessIBL into the
    /// cube maps the background and the image-based lighting sample.
    /// </summary>
    public class SkyObject : NullObject
    {
        TextureCubeMap _environment;
        TextureCubeMap _irradiance;
        TextureCubeMap _prefilter;
        Texture2D _brdfLut;

        public Material Material { get; set; }

        public SkyObject(string name) : base(name)
        {
        }

        /// <summary>
        /// Needs the sky and its material acquired. The maps made here are owned by the sky; the
        /// shared BRDF table is acquired once more so it outlives the preprocessor.
        /// </summary>
        public void PreprocessIBL(IblPreprocessor preprocessor)
        {
            _environment = preprocessor.CreateEnvironmentMap(Material.MapKe.Map);
            _irradiance = preprocessor.CreateIrradianceMap(_environment);
            _prefilter = preprocessor.CreatePrefilterMap(_environment);
            _brdfLut = preprocessor.BrdfLut;
            _brdfLut.Acquire();
        }

        public void BindEnvironment(int unit)
        {
            _environment.Bind(unit);
        }

        public void BindIBL(int irradianceUnit, int prefilterUnit, int brdfUnit)
        {
            _irradiance.Bind(irradianceUnit);
            _prefilter.Bind(prefilterUnit);
            _brdfLut.Bind(brdfUnit);
        }

        protected override void DisposeResources()
        {
            _environment?.Dispose();
            _irradiance?.Dispose();
            _prefilter?.Dispose();
            _brdfLut?.Dispose();
            _environment = _irradiance = _prefilter = null;
            _brdfLut = null;
        }
    }
}
