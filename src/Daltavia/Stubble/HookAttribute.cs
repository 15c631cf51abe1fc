using System;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble
{
    /// <summary>
    /// Marks a class the player instantiates and calls on its life cycle events.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [ComVisible(false)]
    public class HookAttribute : Attribute
    {
        public static bool IsHeldBy(Type type) => IsDefined(type, typeof(HookAttribute));
    }
}
