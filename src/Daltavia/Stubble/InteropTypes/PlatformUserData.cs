using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.InteropTypes
{
    /// <summary>
    /// What the platform hands to scripts and nodes: Lua reads it as the global "platform".
    /// </summary>
    [ComVisible(false)]
    public class PlatformUserData
    {
        public double time_s;
        public vec2 resolution;
        public vec2 render_resolution;
        public LuaInputSource input;
        public AudioManager AudioMan;
        /// <summary>
        /// The authoring tool hosting the player, or null when the player runs alone.
        /// </summary>
        public IDaltavia daltavia;
    }
}
