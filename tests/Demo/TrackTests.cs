/*
 * Tests Track.GetValueAt for step, linear and spline keys and for times outside the keys. Each
 * key's Interpolation governs the segment from that key up to the next one.
 */
using Syvidor.Demo.HoboLib.Anim;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class TrackTests
    {
        /// <summary>
        /// Keys are added in the order given.
        /// </summary>
        private static Track TrackOf(params Key[] keys)
        {
            var track = new Track();
            foreach (var key in keys)
                track.Add(key);
            return track;
        }

        [Fact]
        public void StepHoldsTheEarlierKeyUntilTheNext()
        {
            var track = TrackOf(new Key { Time = 0, Value = 2, Interpolation = Interpolation.Step }, new Key { Time = 1, Value = 6 });

            Assert.Equal(2f, track.GetValueAt(0.99f));
        }

        [Fact]
        public void LinearBlendsWithinTheKeysSegment()
        {
            var track = TrackOf(
                new Key { Time = 0, Value = 0, Interpolation = Interpolation.Linear },
                new Key { Time = 1, Value = 10, Interpolation = Interpolation.Linear },
                new Key { Time = 3, Value = 14 });

            Assert.Equal(2.5f, track.GetValueAt(0.25f));
            // Time 2 lies halfway through the segment from the second key (10 at time 1) to the
            // third (14 at time 3), which gives 12.
            Assert.Equal(12f, track.GetValueAt(2f));
        }

        [Fact]
        public void SplineRunsTheTimeThroughTheHandlesBezier()
        {
            // TimeRight and TimeLeft are offsets from their keys' times, which gives the control
            // times 0.5 and 1 - 0.1 = 0.9 used below.
            var track = TrackOf(
                new Key { Time = 0, Value = 0, Interpolation = Interpolation.Spline, TimeRight = 0.5f },
                new Key { Time = 1, Value = 1, TimeLeft = -0.1f });

            // Time: Bezier(0, 0.5, 0.9, 1) at 0.5 = 0.65; value: Bezier(0, 0, 1, 1) at 0.65.
            Assert.Equal(0.71825f, track.GetValueAt(0.5f), 5);
        }

        [Fact]
        public void OutsideTheKeysTheEndValuesHold()
        {
            var track = TrackOf(new Key { Time = 1, Value = 2, Interpolation = Interpolation.Linear }, new Key { Time = 2, Value = 6 });

            // Before the first key, the first value holds. At and after the last key, the last
            // value holds.
            Assert.Equal(2f, track.GetValueAt(0f));
            Assert.Equal(6f, track.GetValueAt(2f));
            Assert.Equal(6f, track.GetValueAt(5f));
        }
    }
}
