/*
 * Animates a second character rig with the same pattern as KevinAnimator: named joints are found
 * once in Attach, head and chin are eased through SRTFilterAnimator instances, eyes are set
 * directly, and head and arm joints receive random SpasselAnimator motion. SetMouth can take
 * per-time samples from MCPelvisSyncdata via the platform clock. ResetRandom controls the
 * generator the spassels are built from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using OpenGL;

namespace Syvidor.Demo
{
    public class MCPelvisAnimator
    {
        private NullObject _rigRootObject;
        private Scene _scene;
        public PlatformUserData _platform;

        /// <summary>
        /// Passed to each SpasselAnimator at construction, so those animators keep whichever
        /// instance was current when Attach ran.
        /// </summary>
        private Random _random = new Random();
        /// <summary>
        /// Starts at 0, so ResetRandom(0) never reseeds and the unseeded default generator stays in
        /// use.
        /// </summary>
        private int _lastSeed = 0;

        private List<NullObject> _eyes = new List<NullObject>();
        private SRTFilterAnimator _headFilter = new SRTFilterAnimator();
        private SRTFilterAnimator _mouthFilter = new SRTFilterAnimator();

        private List<SpasselAnimator> _pelvisSpassels = new List<SpasselAnimator>();

        /// <summary>
        /// Clears the eye and spassel lists first, so calling it again rebinds to another rig;
        /// missing joints are logged and their filters stay unattached.
        /// </summary>
        public void Attach(Scene scene, PlatformUserData platform, PolygonObject rigRootObject)
        {
            _rigRootObject = rigRootObject;
            _scene = scene;
            _platform = platform;

            _eyes.Clear();
            NullObject eyeL;
            if (_rigRootObject.TryFindChild("Eye_L", out eyeL))
                _eyes.Add(eyeL);
            else
                Logger.Log("MCPelvisAnimator Attach: eye l not found");

            NullObject eyeR;
            if (_rigRootObject.TryFindChild("Eye_R", out eyeR))
                _eyes.Add(eyeR);
            else
                Logger.Log("MCPelvisAnimator Attach: eye r not found");


            NullObject head;
            if (_rigRootObject.TryFindChild("Head", out head))
                _headFilter.Attach(scene, head);
            else
                Logger.Log("MCPelvisAnimator Attach: head not found");

            NullObject mouth;
            if (_rigRootObject.TryFindChild("Chin", out mouth))
            {
                _mouthFilter.Attach(scene, mouth);
                _mouthFilter.SetSmoothing(0.05f);
            }
            else
                Logger.Log("MCPelvisAnimator Attach: chin not found");

            _pelvisSpassels.Clear();
            CreatePelvisSpassels(rigRootObject);
        }
        /// <summary>
        /// Replaces the generator only when the seed changes, so repeated calls with one seed do
        /// not restart the sequence. Existing spassels hold the old instance, so call this before
        /// Attach for them to use the seeded one.
        /// </summary>
        public void ResetRandom(int seed)
        {
            if(seed != _lastSeed)
            {
                _random = new Random(seed);
                _lastSeed = seed;
            }
        }

        /// <summary>
        /// Writes the same rotation to however many eyes were found, zero to two.
        /// </summary>
        public void SetEyes(float leftRight, float upDown)
        {
            foreach(var eye in _eyes)
                eye.RelativeRotation = new Vec3(leftRight, upDown, 0.0f);
        }

        public void SetMouth(float openMouth, bool useSyncData = true, float syncDataMultiplier = 1.0f)
        {
            if(useSyncData)
            {
                // 20 samples per second: time_s 2.0 gives index 40. In range, the mouth opens to
                // the larger of half the scaled sample and openMouth, so openMouth acts as a
                // floor: sample 0.6 with openMouth 0.2 gives max(0.3, 0.2) = 0.3.
                int syncDataIndex = (int)Math.Round(_platform.time_s * 20.0);
                if (syncDataIndex >= 0 && syncDataIndex < MCPelvisSyncdata.syncdata.Length)
                    openMouth = Math.Max(syncDataMultiplier * MCPelvisSyncdata.syncdata[syncDataIndex] * 0.5f, openMouth);
            }

            // The opening is a y rotation of the chin joint, eased with the 0.05 smoothing set in
            // Attach.
            _mouthFilter.SetRot(0, openMouth, 0.0f);
        }

        public void SetHead(float rx, float ry, float rz)
        {
            _headFilter.SetRot(rx, ry, rz);
        }

        /// <summary>
        /// Only a missing root stops the update; there is no teeth check here.
        /// </summary>
        public void UpdateAndApply(float deltaTime)
        {
            if (_rigRootObject == null)
            {
                Logger.Log("MCPelvisAnimator Update and apply: rigRootObject was null");
                return;
            }

            _headFilter.UpdateAndApply(deltaTime);
            _mouthFilter.UpdateAndApply(deltaTime);

            foreach (var spassel in _pelvisSpassels)
                spassel.UpdateAndApply(deltaTime);
        }

        /// <summary>
        /// The head gets two animators and each of the four arm segments one with identical
        /// settings; missing joints are skipped without logging.
        /// </summary>
        private void CreatePelvisSpassels(NullObject pelvisRoot)
        {
            NullObject pelvisHead = null;
            if (pelvisRoot.TryFindChild("Head", out pelvisHead))
            {
                var pelvisHeadSpasselPrimary = new SpasselAnimator(_random);
                pelvisHeadSpasselPrimary.SetTiming(1.0f, 0.25f);
                pelvisHeadSpasselPrimary.SetSmoothing(0.95f);
                pelvisHeadSpasselPrimary.SetRange(10.0f, 10.0f, 10.0f, 0.0f, 0.0f, 0.0f);
                pelvisHeadSpasselPrimary.Attach(pelvisHead, true);
                _pelvisSpassels.Add(pelvisHeadSpasselPrimary);

                var pelvisHeadSpasselSecondary = new SpasselAnimator(_random);
                pelvisHeadSpasselSecondary.SetTiming(0.5f, 0.25f);
                pelvisHeadSpasselSecondary.SetSmoothing(0.95f);
                pelvisHeadSpasselSecondary.SetRange(0.0f, 0.0f, 10.0f, 0.1f, 0.1f, 0.1f);
                pelvisHeadSpasselSecondary.Attach(pelvisHead, true);
                _pelvisSpassels.Add(pelvisHeadSpasselSecondary);
            }

            NullObject pelvisUA = null;
            if (pelvisRoot.TryFindChild("Arm_Upper_L", out pelvisUA))
            {
                var pelvisArmSpassel = new SpasselAnimator(_random);
                pelvisArmSpassel.SetTiming(1.5f, 0.25f);
                pelvisArmSpassel.SetSmoothing(0.9f);
                pelvisArmSpassel.SetRange(0.0f, 0.0f, 0.0f, 0.1f, 0.1f, 0.1f);
                pelvisArmSpassel.Attach(pelvisUA, false);
                _pelvisSpassels.Add(pelvisArmSpassel);
            }

            NullObject pelvisLA = null;
            if (pelvisRoot.TryFindChild("Arm_Lower_L", out pelvisLA))
            {
                var pelvisLowerArmSpassel = new SpasselAnimator(_random);
                pelvisLowerArmSpassel.SetTiming(1.5f, 0.25f);
                pelvisLowerArmSpassel.SetSmoothing(0.9f);
                pelvisLowerArmSpassel.SetRange(0.0f, 0.0f, 0.0f, 0.1f, 0.1f, 0.1f);
                pelvisLowerArmSpassel.Attach(pelvisLA, false);
                _pelvisSpassels.Add(pelvisLowerArmSpassel);
            }
            NullObject pelvisUA2 = null;
            if (pelvisRoot.TryFindChild("Arm_Upper_R", out pelvisUA2))
            {
                var pelvisArmSpassel = new SpasselAnimator(_random);
                pelvisArmSpassel.SetTiming(1.5f, 0.25f);
                pelvisArmSpassel.SetSmoothing(0.9f);
                pelvisArmSpassel.SetRange(0.0f, 0.0f, 0.0f, 0.1f, 0.1f, 0.1f);
                pelvisArmSpassel.Attach(pelvisUA2, false);
                _pelvisSpassels.Add(pelvisArmSpassel);
            }

            NullObject pelvisLA2 = null;
            if (pelvisRoot.TryFindChild("Arm_Lower_R", out pelvisLA2))
            {
                var pelvisLowerArmSpassel = new SpasselAnimator(_random);
                pelvisLowerArmSpassel.SetTiming(1.5f, 0.25f);
                pelvisLowerArmSpassel.SetSmoothing(0.9f);
                pelvisLowerArmSpassel.SetRange(0.0f, 0.0f, 0.0f, 0.1f, 0.1f, 0.1f);
                pelvisLowerArmSpassel.Attach(pelvisLA2, false);
                _pelvisSpassels.Add(pelvisLowerArmSpassel);
            }
        }
    }
}
