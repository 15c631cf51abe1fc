/*
 * A mutable pair of floats with lower-case field names, copied on assignment like any struct.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.InteropTypes
{
    [ComVisible(false)]
    public struct vec2
    {
        public float x;
        public float y;

        public vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
