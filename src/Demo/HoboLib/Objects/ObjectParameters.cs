/*
 * Declares light kinds, projection kinds and the indices of per-object animatable parameters.
 * ObjectParameters values index arrays of length Count, which is 32. Several names share a slot:
 * None and ParentID are both 0, and HasWeights, Camera, FocalLength and LightColorR are all 21.
 */
using System.Threading.Tasks;

namespace Syvidor.Demo.HoboLib.Objects
{
    public enum LightType
    {
        None,
        Omni,
        Spot
    }

    public enum ObjectParameters
    {
        None = 0,
        ParentID = 0,
        PositionX = 1,
        PositionY = 2,
        PositionZ = 3,
        RotationX = 4,
        RotationY = 5,
        RotationZ = 6,
        ScaleX = 7,
        ScaleY = 8,
        ScaleZ = 9,
        Visibility = 10,
        RelativePositionX = 11,
        RelativePositionY = 12,
        RelativePositionZ = 13,
        RelativeRotationX = 14,
        RelativeRotationY = 15,
        RelativeRotationZ = 16,
        RelativeScaleX = 17,
        RelativeScaleY = 18,
        RelativeScaleZ = 19,
        GlobalVisibility = 20,
        HasWeights = 21,
        Camera = 21,
        Sky = 22,
        FocalLength = 21,
        LightColorR = 21,
        LightColorG = 22,
        LightColorB = 23,
        LightBrightness = 24,
        LightRadius = 25,
        LightFalloffConstant = 26,
        LightFalloffLinear = 27,
        LightFalloffQuadratic = 28,
        LightCastShadow = 29,
        LightAbsoluteShadowBias = 30,
        LightRelativeShadowBias = 31,
        /// <summary>
        /// TakeData sizes its arrays with this, so every parameter must stay below 32.
        /// </summary>
        Count = 32
    }

    public enum ProjectionType
    {
        Parallel,
        Perspective,
    }
}
