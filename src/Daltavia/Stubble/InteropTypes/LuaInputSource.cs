/*
 * Gives Lua a key-state query: the integer a script passes is cast to an OpenTK key, unchecked,
 * and handed to the delegate the host supplies.
 */
using System;
using System.Runtime.InteropServices;
using OpenTK.Input;

namespace Syvidor.Daltavia.Stubble.InteropTypes
{
    [ComVisible(false)]
    public class LuaInputSource
    {
        private readonly Func<Key, bool> _isKeyDown;

        public LuaInputSource(Func<Key, bool> isKeyDown)
        {
            _isKeyDown = isKeyDown;
        }

        /// <summary>
        /// The key is an OpenTK.Input.Key value.
        /// </summary>
        public bool is_key_down(int key) => _isKeyDown((Key)key);
    }
}
