/*
 * Plays a sequence by time. Each frame it collects the track items whose span [StartTime, End)
 * contains the time. It then reports graphs that were active last frame but are not now through
 * the suspension hook. Finally it runs each active item's graph with time measured from the item's
 * start. Runners are found by the item's GraphIndex.
 */
using System.Linq;
using Syvidor.Daltavia.Stubble.ExtensionPoints;
using Syvidor.Daltavia.Stubble.Playback.Models;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble.Playback
{
    internal class SequenceRunner
    {
        private static DemoPlayer Player => DemoPlayer.Instance;

        private GraphRunner[] _lastActiveGraphRunners;

        private readonly SequenceModel _model;
        private readonly GraphRunner[] _graphRunners;
        private readonly LifeCycleEvents _hookEvents;

        private double BeatsPerMinute => _model.BeatsPerMinute;

        public SequenceRunner(SequenceModel model, GraphRunner[] graphRunners, LifeCycleEvents hookEvents)
        {
            _model = model;
            _graphRunners = graphRunners;
            _hookEvents = hookEvents;
            // Empty at first, so the first frame suspends nothing.
            _lastActiveGraphRunners = new GraphRunner[0];
        }

        public void Initialize()
        {
            Player.BeatsPerMinute = BeatsPerMinute;
        }

        public void RunFrame(double time)
        {
            // get events
            var activeItems = GetItemsRunningAt(time);

            // trigger events
            CallAnyGraphSuspensionEventsFor(activeItems);

            // run graph frames according to time
            RunGraphFramesAt(activeItems, time);
        }

        private void RunGraphFramesAt(TrackItemModel[] activeItems, double time)
        {
            foreach (var item in activeItems)
            {
                var graphRunner = GetGraphRunnerFrom(item);
                // Item time is local: at sequence time 12.5, an item starting at 10 runs at 2.5.
                var runTime = time - item.StartTime;
                // A runner referenced by two active items runs twice in the frame, once for each
                // item's pattern.
                graphRunner.RunFrame(runTime, item.PatternIndex);
            }
        }

        private TrackItemModel[] GetItemsRunningAt(double time)
        {
            return _model.Tracks
                .SelectMany(t => t.Items)
                .Where(item => item.StartTime <= time && item.End > time)
                .ToArray();
        }

        private void CallAnyGraphSuspensionEventsFor(TrackItemModel[] activeItems)
        {
            var activeGraphRunners = activeItems.Select(GetGraphRunnerFrom).ToArray();
            // A set difference by runner reference, so a graph still used by any active item is
            // not reported as suspending.
            var noLongerRunningGraphRunners = _lastActiveGraphRunners.Except(activeGraphRunners).Distinct().ToArray();
            if (noLongerRunningGraphRunners.Any())
            {
                var suspendingGraphsIntro = noLongerRunningGraphRunners.Select(runner => runner.CreateIntrospection()).ToArray();
                _hookEvents.OnGraphsSuspending(suspendingGraphsIntro);
            }

            _lastActiveGraphRunners = activeGraphRunners;
        }

        private GraphRunner GetGraphRunnerFrom(TrackItemModel item) => _graphRunners[item.GraphIndex];
    }
}
