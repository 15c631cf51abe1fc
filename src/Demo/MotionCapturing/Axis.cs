/*
 * Names gamepad inputs and binding sources for motion capture: analog axes split by direction,
 * binding kinds, and a 16-bit button mask.
 */
using System;

namespace Syvidor.Demo.MotionCapturing
{
    public enum AxisType
    {
        LeftTrigger,
        RightTrigger,
        LeftThumbLeft,
        LeftThumbRight,
        LeftThumbUp,
        LeftThumbDown,
        RightThumbLeft,
        RightThumRight,
        RightThumbUp,
        RightThumbDown
    };

    public enum BindingType
    {
        GamepadAxis,
        GamepadButton,
        OscData,
    };

    /// <summary>
    /// Flags values combine with |; bits 0x0400 and 0x0800 have no name.
    /// </summary>
    [Flags]
    public enum GamepadButtonFlags : ushort
    {
        None = 0x0000,
        DPadUp = 0x0001,
        DPadDown = 0x0002,
        DPadLeft = 0x0004,
        DPadRight = 0x0008,
        Start = 0x0010,
        Back = 0x0020,
        LeftThumb = 0x0040,
        RightThumb = 0x0080,
        LeftShoulder = 0x0100,
        RightShoulder = 0x0200,
        A = 0x1000,
        B = 0x2000,
        X = 0x4000,
        Y = 0x8000
    };
}
