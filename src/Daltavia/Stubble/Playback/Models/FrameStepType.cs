/*
 * Enumerates three kinds of frame step: execute, get data and set data.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public enum FrameStepType
    {
        Execute,
        GetData,
        SetData
    }
}
