/*
 * A scene node that additionally holds a JointMatrix; nothing here computes that matrix.
 */
using Syvidor.Demo.HoboLib.Math;

namespace Syvidor.Demo.HoboLib.Objects
{
    public class JointObject : NullObject
    {
        public Mat4 JointMatrix { get; set; }

        public JointObject(string name) : base(name)
        {
        }
    }
}
