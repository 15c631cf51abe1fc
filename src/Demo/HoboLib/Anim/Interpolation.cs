/*
 * Selects how a key blends toward the next one: Step holds the value, Linear draws a straight
 * line, and Spline evaluates a Bezier curve.
 */
namespace Syvidor.Demo.HoboLib.Anim
{
    public enum Interpolation
    {
        Step,
        Linear,
        Spline
    }
}
