/*
 * Names execution phases; the only one defined is AfterNodeAnimation.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Runtime
{
    [ComVisible(false)]
    public enum ExecutionPhase
    {
        AfterNodeAnimation
    }
}
