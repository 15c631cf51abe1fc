using System;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;

namespace Syvidor.Demo
{
    /// <summary>
    /// Random jitter for one node, after Legacy/SpasselAnimator: at random intervals it picks new
    /// position and rotation targets within the set ranges, and eases the current offsets towards
    /// them on every update.
    /// </summary>
    public class SpasselAnimator
    {
        private readonly Random _random;
        private NullObject _node;
        private bool _additive;

        // ranges, targets and current offsets: position and rotation
        private float _dpx, _dpy, _dpz, _drx, _dry, _drz;
        private float _tpx, _tpy, _tpz, _trx, _try, _trz;
        private float _cpx, _cpy, _cpz, _crx, _cry, _crz;

        private float _interval;
        private float _randomRange;
        private float _keep;
        private float _delay;

        public SpasselAnimator(Random random)
        {
            _random = random;
        }

        /// <summary>
        /// The wait between new targets is interval plus or minus randomRange/2, in seconds.
        /// </summary>
        public void SetTiming(float interval, float randomRange)
        {
            _interval = interval;
            _randomRange = randomRange;
        }

        /// <summary>
        /// keep is the share of the old offset kept per update; 0.9 closes 10% of the gap each
        /// update, regardless of its time step.
        /// </summary>
        public void SetSmoothing(float keep)
        {
            _keep = keep;
        }

        /// <summary>
        /// Full widths of the target ranges, centred on 0. A zero range freezes that axis.
        /// </summary>
        public void SetRange(float px, float py, float pz, float rx, float ry, float rz)
        {
            _dpx = px; _dpy = py; _dpz = pz;
            _drx = rx; _dry = ry; _drz = rz;
        }

        /// <summary>
        /// additive adds the offsets onto the node's relative position and rotation on each update;
        /// otherwise they replace them.
        /// </summary>
        public void Attach(NullObject node, bool additive)
        {
            _node = node;
            _additive = additive;
        }

        public void UpdateAndApply(float deltaTime)
        {
            _delay -= deltaTime;
            if (_delay <= 0)
            {
                if (_dpx != 0) _tpx = Next() * _dpx;
                if (_dpy != 0) _tpy = Next() * _dpy;
                if (_dpz != 0) _tpz = Next() * _dpz;
                if (_drx != 0) _trx = Next() * _drx;
                if (_dry != 0) _try = Next() * _dry;
                if (_drz != 0) _trz = Next() * _drz;
                _delay = _interval + Next() * _randomRange;
            }

            var inv = 1 - _keep;
            if (_dpx != 0) _cpx = _cpx * _keep + inv * _tpx;
            if (_dpy != 0) _cpy = _cpy * _keep + inv * _tpy;
            if (_dpz != 0) _cpz = _cpz * _keep + inv * _tpz;
            if (_drx != 0) _crx = _crx * _keep + inv * _trx;
            if (_dry != 0) _cry = _cry * _keep + inv * _try;
            if (_drz != 0) _crz = _crz * _keep + inv * _trz;

            var position = new Vec3(_cpx, _cpy, _cpz);
            var rotation = new Vec3(_crx, _cry, _crz);
            if (_additive)
            {
                position = _node.RelativePosition + position;
                rotation = _node.RelativeRotation + rotation;
            }
            _node.RelativePosition = position;
            _node.RelativeRotation = rotation;
        }

        // in [-0.5, 0.5)
        private float Next()
        {
            return (float)(_random.NextDouble() - 0.5);
        }
    }
}
