/*
 * Owns one demo's run. The constructor wires audio, the loading manager, resource loaders, script
 * types and hook instances, then signals loading. CreateProcessor picks the Lua or JSON export,
 * and the host calls RunFrame each frame until it returns false, then Dispose. Work queued with
 * EnqueuePreFrameAction, including the loading manager's render-thread actions, runs at the start
 * of the next RunFrame. The demo clock starts only when loading ends, and when rendering to video
 * each finished demo frame also goes to the encoder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Syvidor.Daltavia.Stubble.ExtensionPoints;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Playback;
using Syvidor.Daltavia.Stubble.Playback.Models;
using Syvidor.Daltavia.Stubble.Runtime;
using Syvidor.Daltavia.Stubble.Scripting;
using Syvidor.Daltavia.Stubble.Synchronization;

namespace Syvidor.Daltavia.Stubble
{
    /// <summary>
    /// Plays one demo: loads its resources through the hooks' loaders, then runs its frames.
    /// </summary>
    [ComVisible(false)]
    public class DemoPlayer : IDisposable
    {
        internal const string LuaExportPath = "demo.lua";
        internal const string ModelExportPath = "demo.json";

        private readonly IFileSystem _fileSystem;
        private readonly ActionQueue _preFrameActions = new ActionQueue();
        private readonly Stopwatch _demoClock = new Stopwatch();
        private readonly VideoEncoder _videoEncoder;
        /// <summary>
        /// Starts true; RunFrame flips it once, when the processor reports loading done, and
        /// nothing sets it back to true.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// Read only when rendering to video, where time advances by what callers assign rather
        /// than by a clock.
        /// </summary>
        private double _time;

        public static DemoPlayer Instance { get; private set; }

        public ILog Log { get; }
        public PlatformUserData PlatformUserData { get; }
        public AudioManager AudioManager { get; }
        public double BeatsPerMinute { get; set; }
        /// <summary>
        /// False while a tool hosts the player: the demo then keeps running past its end.
        /// </summary>
        public bool CanShutdown => PlatformUserData.daltavia == null;
        public int EncoderFps => Arguments.EncoderFps;
        public float RenderWidth => PlatformUserData.resolution.x;
        public float RenderHeight => PlatformUserData.resolution.y;

        /// <summary>
        /// The demo time: when rendering to video the value last set, else the music's position
        /// while there is music, else the seconds since the demo part began.
        /// </summary>
        public double Time
        {
            get
            {
                if (Arguments.RenderToVideo)
                    return _time;
                // Before StartDemoPart the stopwatch has not started, so without music this is
                // zero during loading.
                return AudioManager.IsStreamValid ? AudioManager.StreamPositionInSeconds : _demoClock.Elapsed.TotalSeconds;
            }
            set
            {
                _time = value;
                // Mirrors the value into the platform data, so scripts reading time_s see it
                // before the next RunFrame.
                PlatformUserData.time_s = value;
            }
        }

        internal DemoArguments Arguments { get; }
        internal LoadingManager LoadingManager { get; }
        internal ResourceLoaders ResourceLoaders { get; }
        internal LifeCycleEvents LifeCycleEvents { get; }
        internal StandaloneTypeRetriever TypeRetriever { get; }
        internal CSharpGraphEvents GraphEvents { get; }
        internal DataSourceManager DataSources { get; }
        /// <summary>
        /// What the hooks are handed; a host hands the same to its LifeCycleDataManager.
        /// </summary>
        internal object[] Services { get; }

        internal DemoPlayer(DemoArguments arguments, IFileSystem fileSystem, ILog log, PlatformUserData platform, IntPtr windowHandle)
        {
            // Set before any hook is created; later reads of Instance return the most recently
            // built player.
            Instance = this;
            Arguments = arguments;
            _fileSystem = fileSystem;
            Log = log;
            PlatformUserData = platform;

            // With video output the stream is created in decode-only mode, and StartDemoPart then
            // does not start playback.
            AudioManager = new AudioManager(log, windowHandle) { CreateStreamInDecodeOnlyMode = arguments.RenderToVideo };
            platform.AudioMan = AudioManager;
            AudioManager.Initialize();

            // The loading manager is handed RunOnRenderThreadAsync, so the actions it passes wait
            // in the pre-frame queue until RunFrame or a LoadResource wait loop drains it.
            LoadingManager = new LoadingManager(fileSystem, log, RunOnRenderThreadAsync);
            if (arguments.TracePath != null)
                LoadingManager.EnableLoadingTracingTo(arguments.TracePath);
            ResourceLoaders = new ResourceLoaders(LoadingManager, log);
            LifeCycleEvents = new LifeCycleEvents(log);

            TypeRetriever = new StandaloneTypeRetriever(arguments.ScriptsPath);
            GraphEvents = new CSharpGraphEvents();
            DataSources = new DataSourceManager(ResourceLoaders, platform.daltavia);
            Services = new object[] { log, ResourceLoaders, new TypeRetrievalTypeResolver(TypeRetriever), GraphEvents, DataSources, new PlayerSession() };
            // Hooks are built with Services and registered before OnLoading, so every created hook
            // receives the loading event.
            HookIntrospection.CreateInstances(log, TypeRetriever, Services).ForEach(LifeCycleEvents.AddHook);
            LifeCycleEvents.OnLoading();

            // The encoder is made after OnLoading, so SetVideoEncoderSamples calls made from hooks
            // during OnLoading do nothing.
            if (arguments.RenderToVideo)
                _videoEncoder = new VideoEncoder(arguments.VideoDirectory);
        }

        public bool ExistsStream(string path) => _fileSystem.DoesExist(path);

        public Stream GetStream(string path) => _fileSystem.GetDataStream(path);

        public void EnqueuePreFrameAction(Action action) => _preFrameActions.Enqueue(action);

        public void SetVideoEncoderSamples(short[] samples) => _videoEncoder?.AddSamples(samples);

        /// <summary>
        /// The processor of the demo's export: demo.lua, else demo.json.
        /// </summary>
        internal IDemoProcessor CreateProcessor()
        {
            // demo.lua takes precedence; demo.json is read only when no demo.lua exists.
            if (!ExistsStream(LuaExportPath))
                return new SequenceDemoProcessor(this, JsonConvert.DeserializeObject<DemoModel>(GetStream(ModelExportPath).ReadAllTextAndDispose()));

            var scriptManager = new ScriptManager(this);
            // The export runs once here, before the processor exists, so that it can define its
            // functions in the stubble table.
            scriptManager.RunCode(GetStream(LuaExportPath).ReadAllTextAndDispose(), LuaExportPath);
            return new LuaDemoProcessor(scriptManager, LoadingManager, Log, Arguments);
        }

        /// <summary>
        /// Runs the pre-frame actions, then a loading frame while loading, else a demo frame.
        /// </summary>
        /// <returns>false once the demo is over.</returns>
        internal bool RunFrame(IDemoProcessor processor)
        {
            RunPreFrameActions();
            if (_isLoading)
            {
                // The switch to demo frames happens on the first frame whose loading render
                // returns false; that frame renders no demo frame.
                _isLoading = processor.RenderLoadingFrame();
                if (!_isLoading)
                    StartDemoPart();
                return true;
            }

            // Published before the demo frame, so scripts and graphs read the same time for the
            // whole frame.
            PlatformUserData.time_s = Time;
            if (!processor.RenderDemoFrame())
                return false;
            // Only frames the processor completed are encoded, at the current resolution truncated
            // to whole pixels.
            _videoEncoder?.EncodeFrame((int)RenderWidth, (int)RenderHeight);
            return true;
        }

        internal void RunPreFrameActions() => _preFrameActions.ApplyToAllActions(action => action());

        public void Dispose()
        {
            if (_videoEncoder != null && AudioManager.IsStreamValid)
            {
                var bytesPerSecond = AudioManager.GetNumberOfBytesIn(1.0);
                var frequency = (int)AudioManager.SampleRate;
                // The bytes of one second, divided by two bytes per value times the rate, give the
                // values per sample frame; for 176400 bytes at 44100 Hz this passes 2.
                _videoEncoder.WriteAudio(bytesPerSecond / (sizeof(short) * frequency), frequency);
            }

            AudioManager.Shutdown();
        }

        private void StartDemoPart()
        {
            // Resources queued from now on load at once.
            LoadingManager.ProcessAddedTasksImmediately = true;
            _demoClock.Start();
            // In video mode playback is not started here; otherwise the music starts together with
            // the demo clock.
            if (!Arguments.RenderToVideo && AudioManager.IsStreamValid)
                AudioManager.IsPlaying = true;
        }

        private Task RunOnRenderThreadAsync(Action action)
        {
            var completion = new TaskCompletionSource<bool>();
            // The action runs later, when the queue is drained on the thread calling RunFrame or
            // RunPreFrameActions; the caller gets completion's task, which the queued call hands
            // to GetTaskFor with the action.
            EnqueuePreFrameAction(() => completion.GetTaskFor(() =>
            {
                action();
                return true;
            }));
            return completion.Task;
        }
    }
}
