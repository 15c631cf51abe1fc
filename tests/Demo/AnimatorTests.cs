/*
 * Checks the smoothing animators against exact numbers: each moves its node's transform toward a
 * target so that the remaining gap halves once per smoothing time, whatever the step size. Each
 * test attaches an animator to a new node or rig, sets a target, runs UpdateAndApply and reads the
 * relative transform back.
 */
using System;
using System.Collections.Generic;
using Syvidor.Demo;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Anim;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Objects;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class AnimatorTests
    {
        /// <summary>
        /// Builds a root with one child joint per name, in the given order, for the animators to
        /// find by name.
        /// </summary>
        private static PolygonObject Rig(params string[] jointNames)
        {
            var root = new PolygonObject("rig");
            foreach (var name in jointNames)
                root.AddChild(new JointObject(name));
            return root;
        }

        /// <summary>
        /// Fails the test at once when the rig has no child of that name, so a missing joint is
        /// reported here rather than as a null later.
        /// </summary>
        private static NullObject Joint(NullObject rig, string name)
        {
            Assert.True(rig.TryFindChild(name, out var joint));
            return joint;
        }

        [Fact]
        public void FilterClosesHalfTheGapPerSmoothingTime()
        {
            var node = new NullObject("node");
            var filter = new SRTFilterAnimator();
            filter.Attach(null, node);
            filter.SetSmoothing(0.1f);
            filter.SetPos(8, 0, 0);
            filter.SetRot(0, 4, 0);
            filter.SetScale(-1);

            // One step of exactly the smoothing time halves each gap: position 0 to 8 reaches 4,
            // and rotation 0 to 4 reaches 2.
            filter.UpdateAndApply(0.1f);
            Assert.Equal((4f, 2f, 0.5f), (node.RelativePosition.X, node.RelativeRotation.Y, node.RelativeScale.Z));

            // Each half-length step scales the gap by 0.5^0.5, so two of them halve the remaining
            // gap of 4 and X lands at 6, just as one 0.1 step would.
            filter.UpdateAndApply(0.05f);
            filter.UpdateAndApply(0.05f);
            Assert.Equal(6f, node.RelativePosition.X, 4);
        }

        [Fact]
        public void FilterWithoutSmoothingSnapsToTheTarget()
        {
            var node = new NullObject("node");
            var filter = new SRTFilterAnimator();
            filter.Attach(null, node);
            filter.SetSmoothing(0);
            filter.SetPos(8, 0, 0);

            // With smoothing 0, even a 1 ms step lands exactly on the target.
            filter.UpdateAndApply(0.001f);

            Assert.Equal(8f, node.RelativePosition.X);
        }

        [Fact]
        public void KevinsSuckedInNoseShrinksTheFirstJointFaster()
        {
            var rig = Rig("Teeth", "hjoint1", "hjoint2", "hjoint3", "hjoint4");
            Joint(rig, "Teeth").AddChild(new JointObject("tooth"));
            var kevin = new KevinAnimator();
            kevin.Attach(null, null, rig);

            kevin.SetNose(0, useSyncData: false, suckInAnimTime: 3);
            kevin.UpdateAndApply(0.01f);

            // Half-lives: 0.01 s for the first joint, 0.05 s for the others.
            Assert.Equal(0.5f, Joint(rig, "hjoint1").RelativeScale.X, 4);
            // The other joints cover 0.01 / 0.05 = 0.2 of a half-life, which leaves 0.5^0.2, about
            // 0.87, of the full scale.
            Assert.Equal((float)Math.Pow(0.5, 0.2), Joint(rig, "hjoint4").RelativeScale.X, 4);
        }

        [Fact]
        public void PelvisChinOpensAboutYAtTheMouthSmoothing()
        {
            var rig = Rig("Chin");
            var pelvis = new MCPelvisAnimator();
            pelvis.Attach(null, null, rig);

            pelvis.SetMouth(0.4f, useSyncData: false);
            // A 0.05 s step halves the gap to the 0.4 target, giving 0.2 about Y while X and Z
            // stay untouched.
            pelvis.UpdateAndApply(0.05f);

            var chin = Joint(rig, "Chin").RelativeRotation;
            Assert.Equal((0f, 0.2f, 0f), (chin.X, chin.Y, chin.Z));
        }

        [Fact]
        public void TakeBlendFadesTheActiveTakeInAndTheOthersOut()
        {
            var scene = new Scene("scene", new Dictionary<string, Shader>(), new Dictionary<string, Shader>());
            var takes = new[] { new Take("base", 0), new Take("walk", 1), new Take("run", 2) };
            foreach (var take in takes)
                scene.AddTake(take);
            var blend = new TakeBlendAnimator();
            blend.Attach(scene);
            blend.SetSmoothing(0.1f);

            // Each update moves the active take toward weight 1 and the others toward 0, and sets
            // Time only on the active take: take 2 reaches 0.5 at time 3, then take 1 reaches 0.5
            // at time 5 while take 2 halves to 0.25 and keeps time 3.
            blend.SetActiveTake(2);
            blend.UpdateAndApply(0.1f, 3);
            blend.SetActiveTake(1);
            blend.UpdateAndApply(0.1f, 5);

            Assert.Equal((0f, 0f), (takes[0].Weight, takes[0].Time));
            Assert.Equal((0.5f, 5f), (takes[1].Weight, takes[1].Time));
            Assert.Equal((0.25f, 3f), (takes[2].Weight, takes[2].Time));
        }
    }
}
