/*
 * Eases one object's translation, rotation and scale toward targets set by SetPos, SetRot and
 * SetScale, and writes the eased values to the object in UpdateAndApply. Current and target state
 * both start at zero, so the object moves from the zero pose toward its first targets.
 */
using System;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;

namespace Syvidor.Demo
{
    public class SRTFilterAnimator
    {
        private NullObject _targetObject;
        private FilterType _filterType;
        private Scene _scene;

        public enum FilterType
        {
            SimpleSmooth,
        }

        private class State
        {
            public float tx, ty, tz;
            public float rx, ry, rz;
            public float s;

            /// <summary>
            /// t of 0 keeps the current value, 1 jumps to the target, and 0.5 goes halfway.
            /// </summary>
            public void LerpTo(State targetState, float t)
            {
                tx = t * (targetState.tx - tx) + tx;
                ty = t * (targetState.ty - ty) + ty;
                tz = t * (targetState.tz - tz) + tz;
                rx = t * (targetState.rx - rx) + rx;
                ry = t * (targetState.ry - ry) + ry;
                rz = t * (targetState.rz - rz) + rz;
                s = t * (targetState.s - s) + s;
            }
        };

        private State _currentState = new State();
        private State _targetState = new State();
        /// <summary>
        /// A half-life in seconds: after this much time the remaining gap to the target is halved.
        /// With deltaTime 0.05 and smoothing 0.05, t is 1 - 0.5^1 = 0.5; at 1e-7 or less the state
        /// snaps to the target.
        /// </summary>
        private float _smoothingTime = 0.1f;

        public void Attach(Scene scene, NullObject targetObject, FilterType filterType = FilterType.SimpleSmooth)
        {
            _targetObject = targetObject;
            _scene = scene;
            _filterType = filterType;
        }

        public void SetSmoothing(float smoothingTime)
        {
            _smoothingTime = smoothingTime;
        }

        public void SetRot(float x, float y, float z)
        {
            _targetState.rx = x;
            _targetState.ry = y;
            _targetState.rz = z;
        }

        public void SetPos(float x, float y, float z)
        {
            _targetState.tx = x;
            _targetState.ty = y;
            _targetState.tz = z;
        }

        public void SetScale(float s)
        {
            _targetState.s = s;
        }

        /// <summary>
        /// All three channels are written on every call, so an object given only SetRot still has
        /// its relative position reset to the eased translation, zero by default. Scale is stored
        /// as an offset from 1, so s = -1 yields scale 0.
        /// </summary>
        public void UpdateAndApply(float deltaTime)
        {
            if (_targetObject == null)
            {
                Logger.Log("SRTFilterAnimator Update and apply: targetobject was null");
                return;
            }

            // Find a reasonable, framerate-independent lerp factor
            float t = (_smoothingTime > 1e-7f) ? (1.0f - (float)Math.Pow(0.5, deltaTime / _smoothingTime)) : 1.0f;
            _currentState.LerpTo(_targetState, t);
            _targetObject.RelativePosition = new Vec3(_currentState.tx, _currentState.ty, _currentState.tz);
            _targetObject.RelativeRotation = new Vec3(_currentState.rx, _currentState.ry, _currentState.rz);
            _targetObject.RelativeScale = new Vec3(1.0f + _currentState.s, 1.0f + _currentState.s, 1.0f + _currentState.s);
        }
    }
}
