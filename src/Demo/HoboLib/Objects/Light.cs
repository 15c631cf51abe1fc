/*
 * Describes a light as a scene node. Color, brightness, radius, falloff, the shadow flag and both
 * shadow biases are stored in the shared parameter array, so they travel with CopyParametersTo.
 * LightType and ShadowMapResolution are plain properties and are not copied.
 */
using Syvidor.Demo.HoboLib.Math;

namespace Syvidor.Demo.HoboLib.Objects
{
    public class Light : NullObject
    {
        public LightType LightType { get; set; }
        /// <summary>
        /// Color and Falloff each spread a Vec3 over three separate slots: X/Y/Z map to R/G/B for
        /// Color and to the constant, linear and quadratic terms for Falloff.
        /// </summary>
        public Vec3 Color { get { return new Vec3(GetParameter(ObjectParameters.LightColorR), GetParameter(ObjectParameters.LightColorG), GetParameter(ObjectParameters.LightColorB)); } set { SetParameter(ObjectParameters.LightColorR, value.X); SetParameter(ObjectParameters.LightColorG, value.Y); SetParameter(ObjectParameters.LightColorB, value.Z); } }
        public float Brightness { get { return GetParameter(ObjectParameters.LightBrightness); } set { SetParameter(ObjectParameters.LightBrightness, value); } }
        public float Radius { get { return GetParameter(ObjectParameters.LightRadius); } set { SetParameter(ObjectParameters.LightRadius, value); } }
        public Vec3 Falloff { get { return new Vec3(GetParameter(ObjectParameters.LightFalloffConstant), GetParameter(ObjectParameters.LightFalloffLinear), GetParameter(ObjectParameters.LightFalloffQuadratic)); } set { SetParameter(ObjectParameters.LightFalloffConstant, value.X); SetParameter(ObjectParameters.LightFalloffLinear, value.Y); SetParameter(ObjectParameters.LightFalloffQuadratic, value.Z); } }
        /// <summary>
        /// Stored as 1 or 0, and any nonzero value reads back as true.
        /// </summary>
        public bool CastShadow { get { return GetParameter(ObjectParameters.LightCastShadow) != 0; } set { SetParameter(ObjectParameters.LightCastShadow, value ? 1f : 0f); } }
        public int ShadowMapResolution { get; set; }
        public float AbsoluteShadowBias { get { return GetParameter(ObjectParameters.LightAbsoluteShadowBias); } set { SetParameter(ObjectParameters.LightAbsoluteShadowBias, value); } }
        public float RelativeShadowBias { get { return GetParameter(ObjectParameters.LightRelativeShadowBias); } set { SetParameter(ObjectParameters.LightRelativeShadowBias, value); } }

        public Light(string name) : base(name)
        {
            // These writes go through SetParameter, which also marks the local matrix for one
            // rebuild on its next read.
            AbsoluteShadowBias = 20f;
            RelativeShadowBias = 1f;
        }
    }
}
