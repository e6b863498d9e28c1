using CYTELOR.Detection.Jump.Algo.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYTELOR.Detection.Jump.Algo
{
    public class JumpAlgoConfig
    {
        /// <summary>
        /// How far, in metres, both feet must be above the floor for a frame to count as in the
        /// air; it lies above the sensor's jitter.
        /// </summary>
        public double TakeoffHeight { get; set; }

        public static JumpAlgoConfig DefaultJumpAlgoConfig
        {
            get { return new JumpAlgoConfig() { TakeoffHeight = 0.05 }; }
        }
    }

    public class JumpAlgo
    {
        private readonly JumpAlgoConfig _config;

        public JumpAlgo(JumpAlgoConfig config)
        {
            _config = config;
        }

        public void AnalyseJumpHighData(List<JointRecordInfo> leftFootDatas, List<JointRecordInfo> rightFootDatas, ref List<JumpHighFootInfo> jumpHighFootInfos)
        {
            var heights = HeightsAboveFloor(PairFrames(leftFootDatas, rightFootDatas));

            foreach (var jump in FindJumps(heights))
            {
                var peak = heights.Skip(jump.Takeoff + 1).Take(jump.Landing - jump.Takeoff - 1).Max();
                jumpHighFootInfos.Add(new JumpHighFootInfo() { JumpHeight = peak });
            }
        }

        public void AnalyseJumpLongData(List<JointRecordInfo> leftFootDatas, List<JointRecordInfo> rightFootDatas, ref List<JumpLongZInfo> jumpLongZInfos)
        {
            var frames = PairFrames(leftFootDatas, rightFootDatas);

            foreach (var jump in FindJumps(HeightsAboveFloor(frames)))
            {
                var length = FeetZ(frames[jump.Landing]) - FeetZ(frames[jump.Takeoff]);
                jumpLongZInfos.Add(new JumpLongZInfo() { JumpLength = Math.Abs(length) });
            }
        }

        /// <summary>
        /// Pairs the two feet by frame time; a frame that lacks one foot is left out.
        /// </summary>
        private static List<(double[] Left, double[] Right)> PairFrames(List<JointRecordInfo> leftFootDatas, List<JointRecordInfo> rightFootDatas)
        {
            var rightByTime = new Dictionary<DateTime, double[]>();
            foreach (var item in rightFootDatas)
            {
                rightByTime[item.Time] = item.Position;
            }

            var frames = new List<(double[] Left, double[] Right)>();
            foreach (var item in leftFootDatas)
            {
                double[] right;
                if (rightByTime.TryGetValue(item.Time, out right))
                {
                    frames.Add((item.Position, right));
                }
            }
            return frames;
        }

        /// <summary>
        /// The height of the lower foot above the floor in each frame. The floor is the median
        /// height of the lower foot, where the feet stand for most of the recording.
        /// </summary>
        private static double[] HeightsAboveFloor(List<(double[] Left, double[] Right)> frames)
        {
            var lower = frames.Select(x => Math.Min(x.Left[1], x.Right[1])).ToArray();
            if (lower.Length == 0) { return lower; }

            var floor = lower.OrderBy(y => y).ElementAt(lower.Length / 2);
            return lower.Select(y => y - floor).ToArray();
        }

        /// <summary>
        /// Each jump is a run of frames in the air, given by the last standing frame before it
        /// (Takeoff) and the first standing frame after it (Landing). A run without both, at the
        /// start or end of the recording, is no whole jump and is left out.
        /// </summary>
        private List<(int Takeoff, int Landing)> FindJumps(double[] heights)
        {
            var jumps = new List<(int Takeoff, int Landing)>();
            var takeoff = -1;

            for (int i = 1; i < heights.Length; i++)
            {
                var inAir = heights[i] > _config.TakeoffHeight;
                var wasInAir = heights[i - 1] > _config.TakeoffHeight;

                if (inAir && !wasInAir)
                {
                    takeoff = i - 1;
                }
                else if (!inAir && wasInAir && takeoff >= 0)
                {
                    jumps.Add((takeoff, i));
                    takeoff = -1;
                }
            }
            return jumps;
        }

        private static double FeetZ((double[] Left, double[] Right) frame)
        {
            return (frame.Left[2] + frame.Right[2]) / 2;
        }
    }
}
