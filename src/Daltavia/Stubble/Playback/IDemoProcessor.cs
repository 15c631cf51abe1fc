/*
 * A disposable processor with separate loading-frame and demo-frame render calls, each returning a
 * bool.
 */
using System;
using Syvidor.Daltavia.Stubble.Playback;
using Syvidor.Daltavia.Stubble.Playback.Models;

namespace Syvidor.Daltavia.Stubble.Playback
{
    internal interface IDemoProcessor : IDisposable
    {
        bool RenderLoadingFrame();
        bool RenderDemoFrame();
    }
}
