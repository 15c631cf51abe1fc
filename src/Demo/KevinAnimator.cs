/*
 * Drives a character rig by finding named joints under a root object once in Attach and then
 * layering three kinds of motion on them. Head and nose joints go through SRTFilterAnimator
 * instances that ease toward targets set by SetHead and SetNose. Eyes and teeth are written
 * directly, and body parts get random SpasselAnimator motion. SetNose can read per-time samples
 * from KevinSyncData using the platform clock, and UpdateAndApply advances everything by
 * deltaTime.
 */
using System;
using System.Collections.Generic;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using OpenGL;

namespace Syvidor.Demo
{
    public class KevinAnimator
    {
        private NullObject _rigRootObject;
        private Scene _scene;
        public PlatformUserData _platform;
        private float _scaleFactor = 1.0f;

        /// <summary>
        /// Offset added to 1.0 to give the scale of the tooth picked each update; 0 leaves it at
        /// unit scale, 0.2 gives 1.2.
        /// </summary>
        private float _tScale = 0.0f;

        /// <summary>
        /// Two separate generators, so drawing random teeth each update does not advance the
        /// sequence the spassel animators share.
        /// </summary>
        private Random _spasselRandom = new Random();
        private Random _teethRandom = new Random();

        /// <summary>
        /// Children of the "Teeth" joint, or null when that joint was not found; null makes
        /// UpdateAndApply return early.
        /// </summary>
        private List<NullObject> _teeth = null;
        /// <summary>
        /// Left eye first, then right, and only those found; SetEyes relies on this order for the
        /// sign of the squint.
        /// </summary>
        private List<NullObject> _eyes = new List<NullObject>();

        private List<SpasselAnimator> _kevinSpassels = new List<SpasselAnimator>();

        private SRTFilterAnimator _headFilter = new SRTFilterAnimator();
        /// <summary>
        /// _noseFilter0 drives hjoint1, and _noseFilter1 to _noseFilter3 drive hjoint2 to hjoint4;
        /// SetNose rotates only filters 1 to 3 but scales all four.
        /// </summary>
        private SRTFilterAnimator _noseFilter0 = new SRTFilterAnimator();
        private SRTFilterAnimator _noseFilter1 = new SRTFilterAnimator();
        private SRTFilterAnimator _noseFilter2 = new SRTFilterAnimator();
        private SRTFilterAnimator _noseFilter3 = new SRTFilterAnimator();

        /// <summary>
        /// The eye and spassel lists are cleared first, so calling this again rebinds to another
        /// rig. A missing joint is only logged and its filter stays unattached, so that filter
        /// later logs on update instead of moving anything.
        /// </summary>
        public void Attach(Scene scene, PlatformUserData platform, PolygonObject rigRootObject, float scaleFactor = 1.0f)
        {
            _rigRootObject = rigRootObject;
            _scene = scene;
            _scaleFactor = scaleFactor;
            _platform = platform;

            NullObject teethJoint;
            if (_rigRootObject.TryFindChild("Teeth", out teethJoint))
            {
                _teeth = teethJoint.GetChildren();
            }
            else
            {
                Logger.Log("KevinAnimator Attach: teeth not found");
                _teeth = null;
            }

            _eyes.Clear();
            NullObject eyeL;
            if (_rigRootObject.TryFindChild("Eye.L", out eyeL))
                _eyes.Add(eyeL);
            else
                Logger.Log("KevinAnimator Attach: eye l not found");

            NullObject eyeR;
            if (_rigRootObject.TryFindChild("Eye.R", out eyeR))
                _eyes.Add(eyeR);
            else
                Logger.Log("KevinAnimator Attach: eye r not found");

            NullObject hjoint1;
            if (_rigRootObject.TryFindChild("hjoint1", out hjoint1))
            {
                _noseFilter0.Attach(scene, hjoint1);
                _noseFilter0.SetSmoothing(0.05f);
            }
            else
                Logger.Log("KevinAnimator Attach: hjoint1 not found");

            NullObject hjoint2;
            if (_rigRootObject.TryFindChild("hjoint2", out hjoint2))
            {
                _noseFilter1.Attach(scene, hjoint2);
                _noseFilter1.SetSmoothing(0.05f);
            }
            else
                Logger.Log("KevinAnimator Attach: hjoint2 not found");

            NullObject hjoint3;
            if (_rigRootObject.TryFindChild("hjoint3", out hjoint3))
            {
                _noseFilter2.Attach(scene, hjoint3);
                _noseFilter2.SetSmoothing(0.05f);
            }
            else
                Logger.Log("KevinAnimator Attach: hjoint3 not found");

            NullObject hjoint4;
            if (_rigRootObject.TryFindChild("hjoint4", out hjoint4))
            {
                _noseFilter3.Attach(scene, hjoint4);
                _noseFilter3.SetSmoothing(0.05f);
            }
            else
                Logger.Log("KevinAnimator Attach: hjoint4 not found");

            NullObject headjoint;
            if (_rigRootObject.TryFindChild("Head", out headjoint))
                _headFilter.Attach(scene, headjoint);
            else
                Logger.Log("KevinAnimator Attach: head not found");


            _kevinSpassels.Clear();
            CreateKevinSpassels(rigRootObject);
        }

        public void SetTeethScale(float newScale)
        {
            _tScale = newScale;
        }

        public void SetEyes(float leftRight, float upDown, float squint = 0)
        {
            // If either eye lookup failed this does nothing, since both indices are written.
            if (_eyes.Count != 2)
                return;
            // Squint adds to the first eye's x rotation and subtracts from the second's; leftRight
            // 0.2 with squint 0.1 gives 0.3 and 0.1.
            _eyes[0].RelativeRotation = new Vec3(leftRight + squint, upDown, 0);
            _eyes[1].RelativeRotation = new Vec3(leftRight - squint, upDown, 0);
        }

        public void SetHead(float rx, float ry, float rz)
        {
            _headFilter.SetRot(rx, ry, rz);
        }

        public void SetNose(float openNose, bool useSyncData = true, float syncDataMultiplier = 1.0f, float suckInAnimTime = 0.0f)
        {
            if(useSyncData)
            {
                // Sync data holds 20 samples per second: time_s 1.26 gives 25.2, rounded to index
                // 25.
                int syncDataIndex = (int)Math.Round(_platform.time_s * 20.0);
                // In range, openNose becomes the negated sum of half the scaled sample and the
                // passed value: sample 0.4, multiplier 1, openNose 0.1 gives -(0.2 + 0.1) = -0.3.
                // Out of range, openNose is used as passed.
                if (syncDataIndex >= 0 && syncDataIndex < KevinSyncData.syncdata.Length)
                    openNose = -(syncDataMultiplier * KevinSyncData.syncdata[syncDataIndex] * 0.5f + openNose);
            }

            // Only hjoint2 to hjoint4 get the z rotation; hjoint1's filter keeps its last rotation
            // target, zero by default.
            _noseFilter1.SetRot(0, 0, openNose);
            _noseFilter2.SetRot(0, 0, openNose);
            _noseFilter3.SetRot(0, 0, openNose);

            // Above 2 every nose filter targets -1, which the filter applies as 1 + s = 0 and so
            // collapses the joints; above 1 hjoint2 to hjoint4 grow to 1.6, 1.7 and 1.8; otherwise
            // all return to unit scale.
            if(suckInAnimTime > 2.0f)
            {
                // The faster 0.01 smoothing on hjoint1 holds only in this branch; the other
                // branches set it back to 0.05 on every call.
                _noseFilter0.SetSmoothing(0.01f);
                _noseFilter0.SetScale(-1);
                _noseFilter1.SetScale(-1);
                _noseFilter2.SetScale(-1);
                _noseFilter3.SetScale(-1);
            }
            else if(suckInAnimTime > 1.0f)
            {
                _noseFilter0.SetSmoothing(0.05f);
                _noseFilter0.SetScale(0);
                _noseFilter1.SetScale(0.6f);
                _noseFilter2.SetScale(0.7f);
                _noseFilter3.SetScale(0.8f);
            }
            else
            {
                _noseFilter0.SetSmoothing(0.05f);
                _noseFilter0.SetScale(0);
                _noseFilter1.SetScale(0);
                _noseFilter2.SetScale(0);
                _noseFilter3.SetScale(0);
            }
        }

        public void UpdateAndApply(float deltaTime)
        {
            if (_rigRootObject == null)
            {
                Logger.Log("KevinAnimator Update and apply: rigRootObject was null");
                return;
            }

            // With no teeth found this returns before the filters and spassels run, so the whole
            // rig stays still.
            if (_teeth == null)
            {
                Logger.Log("KevinAnimator Update and apply: teeth was null");
                return;
            }

            _headFilter.UpdateAndApply(deltaTime);
            _noseFilter0.UpdateAndApply(deltaTime);
            _noseFilter1.UpdateAndApply(deltaTime);
            _noseFilter2.UpdateAndApply(deltaTime);
            _noseFilter3.UpdateAndApply(deltaTime);
            int numTeeth = _teeth.Count;
            // One tooth per call; teeth not chosen keep the rotation and scale last written to
            // them.
            int activeTeethIndex = _teethRandom.Next(numTeeth);
            float rndx = (float)_teethRandom.NextDouble() - 0.5f;
            float rndy = (float)_teethRandom.NextDouble() - 0.5f;
            float rndz = (float)_teethRandom.NextDouble() - 0.5f;
            // NextDouble lies in [0, 1), so after subtracting 0.5 and scaling by 0.1 each axis
            // gets a rotation in [-0.05, 0.05).
            _teeth[activeTeethIndex].RelativeRotation = new Vec3(rndx * 0.1f, rndy * 0.1f, rndz * 0.1f);
            _teeth[activeTeethIndex].RelativeScale = new Vec3(1.0f + _tScale, 1.0f + _tScale, 1.0f + _tScale);

            foreach (var spassel in _kevinSpassels)
                spassel.UpdateAndApply(deltaTime);
        }

        /// <summary>
        /// Builds two head animators and one per limb, all drawing from _spasselRandom; a part
        /// whose joint is missing is skipped without logging.
        /// </summary>
        private void CreateKevinSpassels(NullObject kevinRoot)
        {
            NullObject kevinHead = null;
            if (kevinRoot.TryFindChild("Head", out kevinHead))
            {
                var kevinHeadSpasselPrimary = new SpasselAnimator(_spasselRandom);
                kevinHeadSpasselPrimary.SetTiming(1.0f, 0.25f);
                kevinHeadSpasselPrimary.SetSmoothing(0.95f);
                kevinHeadSpasselPrimary.SetRange(10.0f, 10.0f, 10.0f, 0.0f, 0.0f, 0.0f);
                kevinHeadSpasselPrimary.Attach(kevinHead, true);
                _kevinSpassels.Add(kevinHeadSpasselPrimary);

                var kevinHeadSpasselSecondary = new SpasselAnimator(_spasselRandom);
                kevinHeadSpasselSecondary.SetTiming(0.5f, 0.25f);
                kevinHeadSpasselSecondary.SetSmoothing(0.95f);
                kevinHeadSpasselSecondary.SetRange(0.0f, 0.0f, 10.0f, 0.1f, 0.1f, 0.1f);
                kevinHeadSpasselSecondary.Attach(kevinHead, true);
                _kevinSpassels.Add(kevinHeadSpasselSecondary);
            }

            NullObject kevinArmL = null;
            if (kevinRoot.TryFindChild("Arm.L", out kevinArmL))
            {
                var kevinArmSpassel = new SpasselAnimator(_spasselRandom);
                kevinArmSpassel.SetTiming(1.5f, 0.25f);
                kevinArmSpassel.SetSmoothing(0.9f);
                kevinArmSpassel.SetRange(0.0f, 0.0f, 0.0f, 0.5f, 0.5f, 0.5f);
                kevinArmSpassel.Attach(kevinArmL, false);
                _kevinSpassels.Add(kevinArmSpassel);
            }

            NullObject kevinArmR = null;
            if (kevinRoot.TryFindChild("Arm.R", out kevinArmR))
            {
                var kevinArmSpassel = new SpasselAnimator(_spasselRandom);
                kevinArmSpassel.SetTiming(1.5f, 0.25f);
                kevinArmSpassel.SetSmoothing(0.9f);
                kevinArmSpassel.SetRange(0.0f, 0.0f, 0.0f, 0.5f, 0.5f, 0.5f);
                kevinArmSpassel.Attach(kevinArmR, false);
                _kevinSpassels.Add(kevinArmSpassel);
            }

            NullObject kevinLegL = null;
            if (kevinRoot.TryFindChild("Leg.L", out kevinLegL))
            {
                var kevinLegSpassel = new SpasselAnimator(_spasselRandom);
                kevinLegSpassel.SetTiming(0.3f, 0.1f);
                kevinLegSpassel.SetSmoothing(0.9f);
                kevinLegSpassel.SetRange(0.0f, 0.0f, 0.0f, 0.2f, 0.2f, 0.2f);
                kevinLegSpassel.Attach(kevinLegL, false);
                _kevinSpassels.Add(kevinLegSpassel);
            }

            NullObject kevinLegR = null;
            if (kevinRoot.TryFindChild("Leg.R", out kevinLegR))
            {
                var kevinLegSpassel = new SpasselAnimator(_spasselRandom);
                kevinLegSpassel.SetTiming(0.25f, 0.1f);
                kevinLegSpassel.SetSmoothing(0.9f);
                kevinLegSpassel.SetRange(0.0f, 0.0f, 0.0f, 0.2f, 0.2f, 0.2f);
                kevinLegSpassel.Attach(kevinLegR, false);
                _kevinSpassels.Add(kevinLegSpassel);
            }

        }
    }
}
