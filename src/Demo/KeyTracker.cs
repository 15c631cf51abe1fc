/*
 * Turns a per-frame key-down reading into press and release edges by keeping the previous and
 * current state. UpdateState should run once per frame before the properties are read; a second
 * call in the same frame copies the current state into the previous one and clears any edge.
 */
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Demo
{
    public class KeyTracker
    {
        private bool _currentState;
        private bool _lastState;

        private readonly int _trackedKey;

        public bool IsDown
        {
            get
            {
                return _currentState;
            }
        }

        public bool IsUp
        {
            get
            {
                return !_currentState;
            }
        }

        public bool IsPressed
        {
            get
            {
                return (_currentState && !_lastState);
            }
        }

        public bool IsReleased
        {
            get
            {
                return (!_currentState && _lastState);
            }
        }

        private LuaInputSource InputSource
        {
            get
            {
                // Read through the DemoPlayer singleton, so the player must exist before
                // UpdateState runs.
                return DemoPlayer.Instance.PlatformUserData.input;
            }
        }

        public KeyTracker(int trackedKey)
        {
            _trackedKey = trackedKey;
        }

        public void UpdateState()
        {
            _lastState = _currentState;
            _currentState = InputSource.is_key_down(_trackedKey);
        }
    }
}
