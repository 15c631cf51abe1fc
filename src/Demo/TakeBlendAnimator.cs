/*
 * Crossfades the scene's animation takes by easing each take's weight toward 1 for the active take
 * and toward 0 for the rest, with the same half-life lerp as SRTFilterAnimator. Attach makes one
 * state per take counted at that moment; takes added later are not tracked.
 */
using System;
using System.Collections.Generic;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Anim;

namespace Syvidor.Demo
{
    public class TakeBlendAnimator
    {
        private Scene _scene;
        private int _activeTake = 0;

        public enum FilterType
        {
            SimpleSmooth,
        }

        private class State
        {
            public float CurrentValue { get; private set; }

            public void LerpTo(float targetValue, float t)
            {
                CurrentValue = t * (targetValue - CurrentValue) + CurrentValue;
            }
        };

        private float _smoothingTime = 0.1f;
        private readonly List<State> _takeStates = new List<State>();

        public void Attach(Scene scene, FilterType filterType = FilterType.SimpleSmooth)
        {
            _scene = scene;
            _takeStates.Clear();

            int numTakes = _scene.GetNumTakes();
            for (int i = 0; i < numTakes; i++)
                _takeStates.Add(new State());
        }

        public void SetSmoothing(float smoothingTime)
        {
            _smoothingTime = smoothingTime;
        }

        public void SetActiveTake(int take)
        {
            _activeTake = take;
        }

        /// <summary>
        /// Take index 0 is skipped and never weighted here; an active index of 0 or out of range
        /// fades every other take toward 0. Only the active take's time is set to animTime, so
        /// fading-out takes hold their last time.
        /// </summary>
        public void UpdateAndApply(float deltaTime, float animTime)
        {
            if (_scene == null)
            {
                Logger.Log("TakeBlendAnimator Update and apply: scene was null");
                return;
            }

            _scene.ResetTakeWeights();

            float t = (_smoothingTime > 1e-7f) ? (1.0f - (float)Math.Pow(0.5, deltaTime / _smoothingTime)) : 1.0f;
            for (int i = 1; i < _takeStates.Count; i++)
            {
                float newTakeValue = (_activeTake == i) ? 1.0f : 0.0f;
                _takeStates[i].LerpTo(newTakeValue, t);
                Take take = _scene.GetTake(i);
                if (take != null)
                {
                    take.Weight = _takeStates[i].CurrentValue;
                    if (_activeTake == i)
                        take.Time = animTime;
                }
            }
        }
    }
}
