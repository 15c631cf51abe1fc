/*
 * Drives a SpasselAnimator seeded with Random(7) on a NullObject and checks the position and
 * rotation offsets it applies. The tests show that offsets stay within half the configured range,
 * that a zero range holds an axis still, and that additive mode adds onto the node's pose instead
 * of replacing it. The fixed seed lets two animators built the same way produce the same offsets.
 */
using System;
using System.Linq;
using Syvidor.Demo;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class SpasselAnimatorTests
    {
        /// <summary>
        /// Position comes before rotation here, matching the order of SetRange's six arguments.
        /// </summary>
        private static float[] Pose(NullObject node) => new[]
        {
            node.RelativePosition.X, node.RelativePosition.Y, node.RelativePosition.Z,
            node.RelativeRotation.X, node.RelativeRotation.Y, node.RelativeRotation.Z,
        };

        /// <summary>
        /// SetTiming's second argument is 0 in every test, and SetRange uses the same six ranges in
        /// every animator built here.
        /// </summary>
        private static SpasselAnimator Spassel(NullObject node, bool additive, float keep, float interval)
        {
            var spassel = new SpasselAnimator(new Random(7));
            spassel.SetTiming(interval, 0);
            spassel.SetSmoothing(keep);
            spassel.SetRange(2, 4, 6, 0.2f, 0.4f, 0.6f);
            spassel.Attach(node, additive);
            return spassel;
        }

        [Fact]
        public void OffsetsStayWithinHalfTheRange()
        {
            var node = new NullObject("node");
            // A new target every update, reached at once.
            var spassel = Spassel(node, additive: false, keep: 0, interval: 0);
            // These are half of each range passed to SetRange: 2, 4, 6, 0.2, 0.4 and 0.6.
            var halves = new[] { 1f, 2, 3, 0.1f, 0.2f, 0.3f };
            var largest = new float[6];

            for (int i = 0; i < 200; ++i)
            {
                spassel.UpdateAndApply(0.02f);
                var pose = Pose(node);
                for (int axis = 0; axis < 6; ++axis)
                    largest[axis] = Math.Max(largest[axis], Math.Abs(pose[axis]) / halves[axis]);
            }

            // Over 200 updates, every axis must reach at least 90% of its half-range and never
            // pass it.
            Assert.All(largest, share => Assert.InRange(share, 0.9f, 1f));
        }

        [Fact]
        public void AZeroRangeFreezesThatAxis()
        {
            var node = new NullObject("node");
            // The long interval keeps one target across both updates. A smoothing of 0.5 leaves
            // the pose short of that target, so axis 1 still moves on the second update.
            var spassel = Spassel(node, additive: false, keep: 0.5f, interval: 100);
            spassel.UpdateAndApply(0.02f);
            var before = Pose(node);

            spassel.SetRange(0, 4, 6, 0.2f, 0.4f, 0);
            spassel.UpdateAndApply(0.02f);
            var after = Pose(node);

            // A nonzero first value shows the frozen axis holds its earlier offset rather than
            // sitting at zero.
            Assert.NotEqual(0f, before[0]);
            Assert.Equal((before[0], before[5]), (after[0], after[5]));
            Assert.NotEqual(before[1], after[1]);
        }

        [Fact]
        public void AdditiveAddsOntoTheNodesPoseOtherwiseSets()
        {
            NullObject Posed() => new NullObject("node") { RelativePosition = new Vec3(10, 20, 30), RelativeRotation = new Vec3(1, 2, 3) };
            var added = Posed();
            var set = Posed();
            var addingSpassel = Spassel(added, additive: true, keep: 0, interval: 100);
            var settingSpassel = Spassel(set, additive: false, keep: 0, interval: 100);

            addingSpassel.UpdateAndApply(0.02f);
            settingSpassel.UpdateAndApply(0.02f);

            // Both animators share the seed and settings, so the additive result must equal the
            // base pose plus the offsets the setting animator wrote.
            Assert.Equal(new[] { 10f, 20, 30, 1, 2, 3 }.Zip(Pose(set), (pose, offset) => pose + offset), Pose(added));
        }
    }
}
