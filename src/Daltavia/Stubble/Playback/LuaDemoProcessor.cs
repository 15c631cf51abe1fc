/*
 * Drives a Lua-scripted demo through a loading phase and a play phase. The constructor reads the
 * export settings and picks two delegates once. The loading delegate either calls the script's own
 * loader function or shows loading manager progress. The demo delegate either runs the script in
 * real time or renders fixed timesteps into the video encoder. RenderLoadingFrame and
 * RenderDemoFrame invoke those delegates, and each returns true while its phase should continue.
 */
using System;
using MoonSharp.Interpreter;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Runtime;
using Syvidor.Daltavia.Stubble.Scripting;

namespace Syvidor.Daltavia.Stubble.Playback
{
    /// <summary>
    /// This demo processor handles different exporter versions,
    /// that provide different mechanism of handling loading
    /// and render to video.
    /// </summary>
    internal class LuaDemoProcessor : IDemoProcessor
    {
        private static DemoPlayer Player => DemoPlayer.Instance;

        /// <summary>
        /// Not readonly because Dispose passes it by ref, which C# allows only for assignable
        /// fields.
        /// </summary>
        private LoadingManager _loadingMan;
        private readonly ScriptManager _scriptManager;
        private readonly ILog _log;
        private readonly DemoArguments _arguments;
        private readonly Func<bool> _renderLoadingFrame;
        private readonly Func<bool> _renderDemoFrame;

        public LuaDemoProcessor(ScriptManager scriptManager, LoadingManager loadingMan, ILog log, DemoArguments arguments)
        {
            _scriptManager = scriptManager ?? throw new ArgumentNullException(nameof(scriptManager));
            _loadingMan = loadingMan ?? throw new ArgumentNullException(nameof(loadingMan));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));

            // Must come after the null checks above. On the loading manager path this queues
            // resources and starts loading through _loadingMan, so loading is already under way
            // before the constructor returns.
            var exportSettings = ProcessExportSettings(scriptManager);
            _renderLoadingFrame = GetLoadingFrameFunction(scriptManager, exportSettings);
            _renderDemoFrame = GetRenderFrameFunction(scriptManager);
        }

        public bool RenderLoadingFrame() => _renderLoadingFrame();

        public bool RenderDemoFrame() => _renderDemoFrame();

        public void Dispose()
        {
            Util.SafeDispose(ref _loadingMan);
            _scriptManager.Shutdown();
        }

        private Func<bool> GetLoadingFrameFunction(ScriptManager scriptManager, ExportSettings exportSettings)
        {
            var useLoadingManager = exportSettings.UseLoadingManager;
            Func<bool> renderLoadingFrame = () => LoadNextResourceAndRender(scriptManager);
            if (useLoadingManager)
            {
                renderLoadingFrame = () => RenderLoadingManagerProgress(scriptManager);
            }

            return renderLoadingFrame;
        }

        private Func<bool> GetRenderFrameFunction(ScriptManager scriptManager)
        {
            // Keeps the demo running after the script reports it is done, for as long as the
            // player cannot shut down yet.
            Func<bool> renderFrame = () => scriptManager.CallRunFrame() || !Player.CanShutdown;
            if (_arguments.RenderToVideo)
            {
                // Renders with a fixed timestep to the video encoder,
                // returning false once the demo has completed.
                var curTime = 0d;
                // curTime is captured by the closure, so the ref updates a value that persists
                // from one frame to the next.
                renderFrame = () => RenderAndEncodeFrame(scriptManager, ref curTime);
            }

            return renderFrame;
        }

        private bool LoadNextResourceAndRender(ScriptManager scriptManager)
        {
            // Looked up on every loading frame; if the function is missing, loading stops with an
            // ArgumentException.
            var loadResourceAndRenderLoaderFunc = scriptManager.GetGlobalTable("stubble").Get("load_resource_and_render_loader");
            if (loadResourceAndRenderLoaderFunc.IsNil())
            {
                throw new ArgumentException("The loaded script has no function called 'load_resource_and_render_loader'. Invalid demo export!");
            }

            var result = loadResourceAndRenderLoaderFunc.Function.Call();
            return result.Boolean;
        }

        private bool RenderLoadingManagerProgress(ScriptManager scriptMan)
        {
            var progress = _loadingMan.Progress;

            // Maps loading progress onto script time at one tenth, so progress 0.5 shows as 0.05
            // seconds.
            Player.PlatformUserData.time_s = progress * 0.1;
            scriptMan.CallRunFrame();
            
            if (_loadingMan.IsFinished)
            {
                // Runs before returning false, so the script is prepared before the first demo
                // frame.
                scriptMan.RunCode("stubble.prepare_demo_run()");
                return false; // switch to the demo part
            }

            return true;
        }

        private ExportSettings ProcessExportSettings(ScriptManager scriptManager)
        {
            var exportSettings = ExportSettings.GetInstanceFrom(scriptManager);
            if (exportSettings.UseLoadingManager)
            {
                PrepareForLoadingManager(scriptManager, exportSettings);
                Message("Loading the demo via loading manager.");
            }
            else
            {
                Message("Loading the demo via the legacy loading mechanism.");
            }

            return exportSettings;
        }

        private void PrepareForLoadingManager(ScriptManager scriptMan, ExportSettings export)
        {
            const string createLoadingResourcesQueueScript = "stubble.load_resources()";
            scriptMan.RunCode(createLoadingResourcesQueueScript);
            // Runs after load_resources has queued the work. StartAsync then begins loading
            // without being awaited.
            _loadingMan.SetExpectedWorkNumbers(export.NumResources, export.NumResourceFiles);
            _loadingMan.StartAsync();
        }

        private void Message(string text) => _log.Message(text);

        /// <summary>
        /// Renders one frame and pipes the result into the Video Encoder.
        /// </summary>
        /// <returns>false after all frames have been rendered.</returns>
        private static bool RenderAndEncodeFrame(ScriptManager scriptManager, ref double curTime)
        {
            // render a BPM-independent number of frames
            var dt = 1d / Player.EncoderFps;
            // At 60 encoder fps, dt is about 0.0167 s. The byte count for that span is halved into
            // 16-bit samples, so 3528 bytes become 1764 shorts.
            var numAudioBytesToGet = Player.AudioManager.GetNumberOfBytesIn(dt);
            var samples = new short[numAudioBytesToGet / 2];
            Player.AudioManager.GetSamples(numAudioBytesToGet, ref samples);
            Player.SetVideoEncoderSamples(samples);
            curTime += dt;

            var ret = scriptManager.CallRunFrame();

            // Notify the player after the demo was processed
            Player.Time = curTime;

            return ret;
        }
    }
}
