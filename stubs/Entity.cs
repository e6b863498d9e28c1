// Stand-in for the host program's API: the entities that the plug-in uses.
using CYTELOR.Basic;
using System.Collections.Generic;

namespace CYTELOR.Entity
{
    /// <summary>One body's joints in one frame, each with its position in camera space.</summary>
    public class FrameJointPositions : Dictionary<BodyJoint, CameraCoordinate> { }

    public class NTAppSetting { }
    public class NTActionGroup { }
    public class NTActionGroupCollection { }
}
