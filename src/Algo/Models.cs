using System;

namespace CYTELOR.Detection.Jump.Algo.Models
{
    /// <summary>
    /// One sample of one joint: the frame's time and the joint's {x, y, z} in camera space, in
    /// metres, Y up and Z away from the camera.
    /// </summary>
    public class JointRecordInfo
    {
        public DateTime Time { get; private set; }
        public double[] Position { get; private set; }

        public JointRecordInfo(DateTime time, double[] position)
        {
            Time = time;
            Position = position;
        }
    }

    public class JumpHighFootInfo
    {
        /// <summary>How high both feet rose above the floor, in metres.</summary>
        public double JumpHeight { get; set; }
    }

    public class JumpLongZInfo
    {
        /// <summary>The distance along Z between takeoff and landing, in metres.</summary>
        public double JumpLength { get; set; }
    }
}
