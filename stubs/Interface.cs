// Stand-in for the host program's API: the interfaces that the plug-in and its start use.
using CYTELOR.Basic;
using CYTELOR.Entity;
using System;
using System.Collections.Generic;

namespace CYTELOR.Interface
{
    public interface IPlugin
    {
        void StartExecuteTask(object taskParam);
        void StopTask();
    }

    public interface IBodyDeviceObserver
    {
        void OnNotifiedWhenReceivedBodyFrame(IBodyDevice bodyDevice, IBodyFrameDescription bodyFrameDescription);
    }

    public interface IBodyDeviceSubject
    {
        void RegistOneObserver(IBodyDeviceObserver observer);
        void RemoveOneObserver(IBodyDeviceObserver observer);
    }

    public interface IBodyDevice
    {
        ColorCoordinate MapCameraPointToColorSpace(CameraCoordinate cameraCoordinate);
    }

    public interface IBodyFrameDescription
    {
        /// <summary>Joint positions of each tracked body, by the body's tracking id.</summary>
        Dictionary<ulong, FrameJointPositions> BodyJointPostionsList { get; }
        DateTime FrameDateTime { get; }
    }

    public interface IBaseWindow { }
    public interface ILogger { }
    public interface IWorkspaceRuntime { }
    public interface IDetectionUser { }
    public interface IDetectionInfo { }
    public interface IDetectionAction { }
    public interface IGestureSignal { }
    public interface IFaceFrameDescription { }
    public interface IColorFrameDescription { }
}
