/*
 * Builds foot tracks frame by frame and feeds them to JumpAlgo. Stand and Jump give a (height, Z)
 * pair per frame, and Foot turns such a sequence into timed JointRecordInfo samples. Each test
 * passes equal or differing left and right lists to AnalyseJumpHighData and AnalyseJumpLongData,
 * then checks how many jumps are found and their heights or lengths.
 */
using CYTELOR.Detection.Jump.Algo;
using CYTELOR.Detection.Jump.Algo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CYTELOR.Plugins.Jump.Tests
{
    public class JumpAlgoTests
    {
        // Each frame gives one sample per foot, 30 a second, as CollectJointDataAndCalculate
        // makes them; the floor is at y = -1.
        private static List<JointRecordInfo> Foot(IEnumerable<(double Y, double Z)> frames)
        {
            var start = new DateTime(2026, 1, 1);
            // Frame i is stamped i/30 s after the start, so lists built from sequences of equal
            // length share every time and PairFrames pairs all their frames; y is lowered by 1, so
            // the median floor that HeightsAboveFloor subtracts sits near -1, not 0.
            return frames.Select((f, i) => new JointRecordInfo(start.AddSeconds(i / 30d), new[] { 0.1, f.Y - 1, f.Z })).ToList();
        }

        private static IEnumerable<(double Y, double Z)> Stand(int frames, double z, double jitter)
        {
            // With jitter 0.01 the offset stays within ±0.01, well under the default TakeoffHeight
            // of 0.05, so standing frames never count as in the air.
            return Enumerable.Range(0, frames).Select(i => (jitter * Math.Sin(i * 1.7), z));
        }

        // Half a second in the air, peaking at height, while Z moves from z0 to z1.
        private static IEnumerable<(double Y, double Z)> Jump(double height, double z0, double z1)
        {
            // Frame 7 peaks at height; the end frames 0 and 14 keep 1 - (7/8)² ≈ 0.23 of it, 0.07
            // m for a 0.30 jump, still above 0.05, so all 15 frames are in the air. Z covers only
            // 1/16 to 15/16 of the way, leaving exactly z0 and z1 to the standing frames at
            // takeoff and landing.
            return Enumerable.Range(0, 15).Select(i => (height * (1 - Math.Pow((i - 7) / 8d, 2)), z0 + (z1 - z0) * (i + 1) / 16));
        }

        [Fact]
        public void TwoVerticalJumpsGiveTheirHeights()
        {
            var frames = Stand(30, 3, 0.01).Concat(Jump(0.30, 3, 3)).Concat(Stand(30, 3, 0.01)).Concat(Jump(0.45, 3, 3)).Concat(Stand(30, 3, 0.01)).ToList();
            var infos = new List<JumpHighFootInfo>();

            new JumpAlgo(JumpAlgoConfig.DefaultJumpAlgoConfig).AnalyseJumpHighData(Foot(frames), Foot(frames), ref infos);

            Assert.Equal(2, infos.Count);
            // The median of the lower foot falls among the 90 standing frames, so the floor lies
            // within the jitter and the peaks come out within 0.015 of 0.30 and 0.45.
            Assert.Equal(0.30, infos[0].JumpHeight, 0.015);
            Assert.Equal(0.45, infos[1].JumpHeight, 0.015);
        }

        [Fact]
        public void LongJumpTowardsTheCameraGivesItsLength()
        {
            var frames = Stand(30, 3, 0.01).Concat(Jump(0.30, 3, 2)).Concat(Stand(30, 2, 0.01)).ToList();
            var infos = new List<JumpLongZInfo>();

            new JumpAlgo(JumpAlgoConfig.DefaultJumpAlgoConfig).AnalyseJumpLongData(Foot(frames), Foot(frames), ref infos);

            Assert.Single(infos);
            // Takeoff stands at Z 3 and landing at Z 2, so the length is |2 - 3| = 1.
            Assert.Equal(1.0, infos[0].JumpLength, 0.02);
        }

        [Fact]
        public void JitterOneRaisedFootOrNoCommonFramesGiveNoJump()
        {
            var algo = new JumpAlgo(JumpAlgoConfig.DefaultJumpAlgoConfig);
            var standing = Foot(Stand(90, 3, 0.02));
            var raised = Foot(Stand(30, 3, 0).Concat(Jump(0.30, 3, 3)).Concat(Stand(30, 3, 0)));
            var landingOnly = Foot(Jump(0.30, 3, 3).Skip(7).Concat(Stand(30, 3, 0)));
            var later = Foot(Stand(90, 3, 0)).Select(x => new JointRecordInfo(x.Time.AddDays(1), x.Position)).ToList();
            // In order: feet jittering ±0.02 in opposite phase, whose lower foot never rises above
            // 0.02; one foot jumping while the other stays down at the same 75 times, so the lower
            // foot never leaves the floor; no samples; no shared times, as the right list is a day
            // later; and a run that starts in the air, with no standing frame before it to serve
            // as takeoff.
            var cases = new[]
            {
                (Left: standing, Right: Foot(Stand(90, 3, -0.02))),
                (Left: raised, Right: Foot(Stand(60 + 15, 3, 0))),
                (Left: new List<JointRecordInfo>(), Right: new List<JointRecordInfo>()),
                (Left: raised, Right: later),
                (Left: landingOnly, Right: landingOnly),
            };

            foreach (var c in cases)
            {
                var high = new List<JumpHighFootInfo>();
                var length = new List<JumpLongZInfo>();
                algo.AnalyseJumpHighData(c.Left, c.Right, ref high);
                algo.AnalyseJumpLongData(c.Left, c.Right, ref length);
                Assert.Empty(high);
                Assert.Empty(length);
            }
        }
    }
}
