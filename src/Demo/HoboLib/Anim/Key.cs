/*
 * A mutable animation key holding an interpolation mode, a time and a value. The left and right
 * handle offsets are added by Track to Time and Value to form Bezier control points.
 */
using Syvidor.Demo.HoboLib.Math;

namespace Syvidor.Demo.HoboLib.Anim
{
    public class Key
    {
        public Interpolation Interpolation { get; set; }
        public float Time { get; set; }
        public float Value { get; set; }
        public float TimeLeft { get; set; }
        public float ValueLeft { get; set; }
        public float TimeRight { get; set; }
        public float ValueRight { get; set; }
    
        public Key() {}
    }
}
