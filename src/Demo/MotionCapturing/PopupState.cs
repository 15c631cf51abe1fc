/*
 * Detects an ImGui popup opening or closing by comparing ImGui's current state with the state
 * recorded at the last Update, so each edge shows until the next Update records it.
 */
using ImGuiNET;
using Syvidor.Daltavia.Stubble;

namespace Syvidor.Demo.MotionCapturing
{
    public class PopupState
    {
        public bool IsOpen { get; private set; }
        private readonly string _popupId;
        private bool IsPopupOpen => ImGui.IsPopupOpen(_popupId);

        public bool IsOpening => IsPopupOpen && !IsOpen;
        public bool IsClosing => !IsPopupOpen && IsOpen;
        public PopupState(string popupId) => _popupId = popupId;

        public void Update() => IsOpen = IsPopupOpen;
        public void OnClosing() => IsOpen = false;
    }
}
