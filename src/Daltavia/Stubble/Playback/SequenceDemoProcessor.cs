using System.Linq;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Playback.Models;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble.Playback
{
    /// <summary>
    /// Plays a model export (demo.json): the loading sequence while the resources load, then the
    /// demo sequence, both over the same graph runners.
    /// </summary>
    internal class SequenceDemoProcessor : IDemoProcessor
    {
        private static DemoPlayer Player => DemoPlayer.Instance;

        private readonly DemoModel _model;
        private readonly GraphRunner[] _graphRunners;
        private readonly SequenceRunner _loadingSequence;
        private readonly SequenceRunner _demoSequence;
        private LoadingManager _loadingMan;

        public SequenceDemoProcessor(DemoPlayer player, DemoModel model)
        {
            _model = model;
            _loadingMan = player.LoadingManager;
            _graphRunners = model.Graphs
                .Select(graph => new GraphRunner(graph, player.TypeRetriever, player.PlatformUserData, player.GraphEvents))
                .ToArray();
            _loadingSequence = new SequenceRunner(model.LoadingSequence, _graphRunners, player.LifeCycleEvents);
            _demoSequence = new SequenceRunner(model.DemoSequence, _graphRunners, player.LifeCycleEvents);

            foreach (var resource in model.Resources)
                player.ResourceLoaders.LoadFromMany(resource.FileDependencies);
            _loadingMan.SetExpectedWorkNumbers(model.Resources.Length, model.ExportSettings.NumResourceFiles);
            _loadingSequence.Initialize();
            _loadingMan.StartAsync();
        }

        /// <summary>
        /// The loading sequence sees the progress as time, on the scale the Lua exports use.
        /// </summary>
        public bool RenderLoadingFrame()
        {
            _loadingSequence.RunFrame(_loadingMan.Progress * 0.1);
            // With nothing queued the progress stays 0, so a model without resources is done at once.
            if (_model.Resources.Length > 0 && !_loadingMan.IsFinished)
                return true;

            _demoSequence.Initialize();
            return false;
        }

        /// <summary>
        /// When rendering to video, each frame is one fixed step, with that step's samples handed
        /// to the encoder.
        /// </summary>
        public bool RenderDemoFrame()
        {
            var time = Player.Time;
            if (Player.Arguments.RenderToVideo)
            {
                var dt = 1d / Player.EncoderFps;
                var samples = new short[Player.AudioManager.GetNumberOfBytesIn(dt) / 2];
                Player.AudioManager.GetSamples(samples.Length * 2, ref samples);
                Player.SetVideoEncoderSamples(samples);
                Player.Time = time + dt;
            }

            _demoSequence.RunFrame(time);
            return time < _model.DemoSequence.LengthInSecs || !Player.CanShutdown;
        }

        public void Dispose()
        {
            Util.SafeDispose(ref _loadingMan);
            foreach (var runner in _graphRunners)
                runner.Shutdown();
        }
    }
}
