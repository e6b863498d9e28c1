// Stand-in for the host program's API: the basic types that the plug-in uses.
namespace CYTELOR.Basic
{
    /// <summary>A point in camera space, in metres: Y up, Z away from the camera.</summary>
    public struct CameraCoordinate
    {
        public float X;
        public float Y;
        public float Z;

        public CameraCoordinate(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>A point in the colour picture, in pixels.</summary>
    public struct ColorCoordinate
    {
        public float X;
        public float Y;

        public ColorCoordinate(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>A body joint, such as "FootLeft" or "HandRight".</summary>
    public class BodyJoint
    {
        public string Name { get; private set; }

        public BodyJoint(string name)
        {
            Name = name;
        }
    }
}
