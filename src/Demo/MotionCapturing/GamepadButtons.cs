/*
 * Keeps the button flags of the current and previous frames so callers can ask for held buttons
 * and for press and release edges. UpdateFrameDataWith must run exactly once per frame before
 * queries; a second call in the same frame makes both states equal, so IsPressed and IsReleased
 * return false.
 */
using SharpDX.XInput;

namespace Syvidor.Demo.MotionCapturing
{
    public class GamepadButtons
    {
        private GamepadButtonFlags _lastFrameState;
        private GamepadButtonFlags _frameState;


        public void UpdateFrameDataWith(Gamepad pad)
        {
            _lastFrameState = _frameState;
            _frameState = (GamepadButtonFlags)pad.Buttons;
        }

        public bool IsDown(GamepadButtonFlags button)
        {
            return _frameState.HasFlag(button);
        }

        public bool IsUp(GamepadButtonFlags button)
        {
            return !IsDown(button);
        }

        public bool IsPressed(GamepadButtonFlags button)
        {
            return !_lastFrameState.HasFlag(button) && IsDown(button);
        }

        public bool IsReleased(GamepadButtonFlags button)
        {
            return _lastFrameState.HasFlag(button) && IsUp(button);
        }
    }
}
