/*
 * A scene node that adds an integer InstanceId and otherwise behaves exactly like NullObject.
 */
using Syvidor.Demo.HoboLib.Math;

namespace Syvidor.Demo.HoboLib.Objects
{
    public class InstanceObject : NullObject
    {
        public int InstanceId { get; set; }

        public InstanceObject(string name) : base(name)
        {
        }
    }
}
