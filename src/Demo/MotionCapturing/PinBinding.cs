/*
 * Holds one pin's input binding as plain indices for JSON, and derives the binding type, gamepad
 * button and axis by indexing each enum's value list; an index out of range yields the enum's
 * default value.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Syvidor.Demo.MotionCapturing
{
    public class PinBinding
    {
        public string NodeName { get; set; }
        public string PinName { get; set; }
        
        public float StartValue { get; set; }
        public float EndValue { get; set; }
        
        public int TypeIdx     { get; set; }
        public int OptionIdx   { get; set; }

        public bool IsActive { get; set;}

        public string OscAddress { get; set; }

        [JsonIgnore]
        public BindingType Type => Util.GetEnumValues<BindingType>().ElementAtOrDefault(TypeIdx);

        [JsonIgnore]
        public GamepadButtonFlags Button => Type == BindingType.GamepadButton
            ? Util.GetEnumValues<GamepadButtonFlags>().ElementAtOrDefault(OptionIdx)
            : GamepadButtonFlags.None;

        /// <summary>
        /// Uses the same OptionIdx as Button, whichever Type is set.
        /// </summary>
        [JsonIgnore]
        public AxisType Axis => Util.GetEnumValues<AxisType>().ElementAtOrDefault(OptionIdx);
    }
}
