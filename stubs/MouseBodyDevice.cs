// Stand-in for the depth camera: no device is rebuilt here. It turns the mouse pointer into one
// body frame, with the hands at the pointer and the feet a fixed distance below them.
using CYTELOR.Basic;
using CYTELOR.Entity;
using CYTELOR.Interface;
using System;
using System.Collections.Generic;
using System.Windows;

namespace CYTELOR.Device
{
    public class MouseBodyDevice : IBodyDevice
    {
        /// <summary>Pixels of the skeleton image per metre of camera space.</summary>
        private const float Scale = 200;
        /// <summary>How far, in metres, the feet are below the hands.</summary>
        private const float FeetBelowHands = 1;
        /// <summary>How far, in metres, one step of the mouse wheel moves the body.</summary>
        private const float DepthStep = 0.1f;

        /// <summary>The body's distance from the camera, in metres.</summary>
        private float _depth = 2.5f;

        /// <summary>Wheel forward steps the body nearer the camera, backward farther.</summary>
        public void StepDepth(int wheelDelta)
        {
            _depth -= Math.Sign(wheelDelta) * DepthStep;
        }

        /// <summary>Camera space maps onto the skeleton image at a fixed scale, its origin at the image's top left.</summary>
        public ColorCoordinate MapCameraPointToColorSpace(CameraCoordinate cameraCoordinate)
        {
            return new ColorCoordinate(cameraCoordinate.X * Scale, -cameraCoordinate.Y * Scale);
        }

        /// <summary>The body frame for a pointer at the given point of the skeleton image.</summary>
        public IBodyFrameDescription FrameAt(Point pointer)
        {
            var hand = new CameraCoordinate((float)pointer.X / Scale, -(float)pointer.Y / Scale, _depth);
            var foot = new CameraCoordinate(hand.X, hand.Y - FeetBelowHands, _depth);

            var joints = new FrameJointPositions();
            joints.Add(new BodyJoint("HandLeft"), hand);
            joints.Add(new BodyJoint("HandRight"), hand);
            joints.Add(new BodyJoint("FootLeft"), foot);
            joints.Add(new BodyJoint("FootRight"), foot);

            return new BodyFrame() { BodyJointPostionsList = new Dictionary<ulong, FrameJointPositions>() { { 1, joints } }, FrameDateTime = DateTime.Now };
        }

        private class BodyFrame : IBodyFrameDescription
        {
            public Dictionary<ulong, FrameJointPositions> BodyJointPostionsList { get; set; }
            public DateTime FrameDateTime { get; set; }
        }
    }
}
