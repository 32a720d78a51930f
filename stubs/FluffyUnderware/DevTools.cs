// Stand-in for Curvy's FluffyUnderware.DevTools: inspector attributes (they only mark fields for the editor).
using System;

namespace FluffyUnderware.DevTools
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class MaxAttribute : UnityEngine.PropertyAttribute
    {
        public readonly float MaxValue;
        public MaxAttribute(float maxValue, string label = "", string tooltip = "") { MaxValue = maxValue; }
    }
}
