/*
 * Poses a rig by writing straight to named joints, looking each joint up again on every call.
 * Breathing moves three spine joints, head turning rotates two neck joints, and CopyPoseFrom
 * mirrors another rig's joints by matching names. Attach must run first.
 */
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using OpenGL;

namespace Syvidor.Demo
{
    public class MakeHumanRigAnimator
    {
        private NullObject _rigRootObject;
        private Scene _scene;
        private float _scaleFactor = 1.0f;

        public void Attach(Scene scene, NullObject rigRootObject, float scaleFactor = 1.0f)
        {
            _rigRootObject = rigRootObject;
            _scene = scene;
            _scaleFactor = scaleFactor;
        }

        /// <summary>
        /// Overwrites the whole relative position, so x and z of these joints become 0. With breath
        /// 0.01 and scale 1, spine03 and spine02 rise 0.01 and spine01 drops 0.02.
        /// </summary>
        public void SetBreath(float breath)
        {
            if (_rigRootObject == null || _scene == null)
                return;

            NullObject spine03 = null;
            if (_rigRootObject.TryFindChild("spine03", out spine03))
            {
                spine03.RelativePosition = new Vec3(0.0f, breath * _scaleFactor, 0.0f);
            }

            NullObject spine02 = null;
            if (_rigRootObject.TryFindChild("spine02", out spine02))
            {
                spine02.RelativePosition = new Vec3(0.0f, breath * _scaleFactor, 0.0f);
            }

            NullObject spine01 = null;
            if (_rigRootObject.TryFindChild("spine01", out spine01))
            {
                spine01.RelativePosition = new Vec3(0.0f, breath * _scaleFactor * -2.0f, 0.0f);
            }
        }

        /// <summary>
        /// Each call replaces the full rotation vector: neck03 gets only x and neck02 only y, so
        /// any other rotation on them is cleared.
        /// </summary>
        public void TurnHead(float leftRight, float upDown)
        {
            if (_rigRootObject == null || _scene == null)
                return;

            NullObject neck3 = null;
            if (_rigRootObject.TryFindChild("neck03", out neck3))
            {
                neck3.RelativeRotation = new Vec3(leftRight, 0.0f, 0.0f);
            }
            NullObject neck2 = null;
            if (_rigRootObject.TryFindChild("neck02", out neck2))
            {
                neck2.RelativeRotation = new Vec3(0.0f, upDown, 0.0f);
            }
        }

        /// <summary>
        /// The other rig must contain a joint named "root", where copying starts. _rigRootObject is
        /// used without a null check, so Attach must come first.
        /// </summary>
        public void CopyPoseFrom(NullObject otherRigRoot)
        {
            NullObject otherRootJoint;
            if (otherRigRoot.TryFindChild("root", out otherRootJoint))
            {
                CopyJointSrtRecursively(otherRootJoint);
            }
            else
            {
                Logger.Log("fail suckage");
            }
        }

        /// <summary>
        /// Copies position and both rotations, but not scale, to the joint here with the same name,
        /// then descends only into JointObject children. A joint with no match stops the copy for
        /// its whole subtree.
        /// </summary>
        private void CopyJointSrtRecursively(NullObject otherJoint)
        {
            NullObject myCorrespondingJoint;
            if (_rigRootObject.TryFindChild(otherJoint.Name, out myCorrespondingJoint))
            {
                myCorrespondingJoint.RelativePosition = otherJoint.RelativePosition;
                myCorrespondingJoint.Rotation = otherJoint.Rotation;
                myCorrespondingJoint.RelativeRotation = otherJoint.RelativeRotation;

                foreach (NullObject childObject in otherJoint.GetChildren())
                {
                    if (childObject is JointObject)
                    {
                        CopyJointSrtRecursively(childObject as JointObject);
                    }
                }
            }
        }
    }
}
