/*
 * Declares a suspend contract and a delegate for drawing geometry with a shader, with a flag for
 * applying materials. It also fixes the uniform locations that Shader's UniformID overloads cast
 * to int. The filter entries reuse scene numbers: ColorSampler, ViewportWidth and ViewportHeight
 * equal ProjectionMatrix, KdMap and Kd.
 */
using Syvidor.Demo.HoboLib.Anim;
using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib
{
    public interface ISuspendable
    {
        void Suspend();
    }

    public delegate void RenderGeometryDelegate(Shader shader, bool applyMaterials);

    public enum UniformID
    {
        ProjectionMatrix = 0,
        ViewMatrix = 1,
        WorldMatrix = 2,
        HasWeights = 3,
        InverseProjectionMatrix = 4,
        InverseViewMatrix = 5,
        LightMatrix = 6,

        KdMap = 10,
        Kd = 11,
        KaMap = 12,
        Ka = 13,
        PmMap = 14,
        Pm = 15,
        PrMap = 16,
        Pr = 17,
        NormMap = 18,

        KeMap = 80,
        Ke = 81,

        IrradianceMap = 20,
        PrefilterMap = 21,
        BrdfLutMap = 22,
        IblIntensity = 23,

        CameraPosition = 30,
        LightPosition = 31,
        LightColor = 32,
        LightRadius = 33,
        LightCastShadow = 34,
        LightFalloff = 35,

        AlbedoMap = 40,
        NormalMap = 41,
        MetallicRoughnessAOMap = 42,
        DepthMap = 43,
        ShadowMap = 44,
        EnvironmentMap = 50,
        EnvironmentMapResolution = 51,
        PrefilterRoughness = 52,

        ViewMatrixArray = 60,

        ObjectID = 70,
        PrefixMatrix = 71,
        KaiserFix = 72,

        /// <summary>
        /// The filters' shaders share these locations with the scene's.
        /// </summary>
        ColorSampler = 0,
        /// <summary>
        /// Enum members with equal values compare equal, so ViewportWidth == KdMap is true, and a
        /// switch over UniformID cannot list both as cases.
        /// </summary>
        ViewportWidth = 10,
        ViewportHeight = 11
    }
}
