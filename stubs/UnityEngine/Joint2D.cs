// Stand-in for Unity's 2D joints: components a scene places; no forces are solved.

namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
    }

    public sealed class RelativeJoint2D : Joint2D
    {
    }
}
