// Stand-in for the attributes of Unity's post-processing stack (UnityEngine.Rendering.PostProcessing) that the game's
// fields carry; they only mark the fields.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MaxAttribute : Attribute
    {
        public readonly float max;
        public MaxAttribute(float max) { this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinMaxAttribute : Attribute
    {
        public readonly float min, max;
        public MinMaxAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
