// Stand-in for MoreMountains Tools' inspector attributes that the game uses; they only mark fields.
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    // Shows the field in the inspector only when the named bool field is true.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
    public class ConditionAttribute : PropertyAttribute
    {
        public string ConditionBoolean;
        public bool Hidden;

        public ConditionAttribute(string conditionBoolean, bool hidden = false)
        {
            ConditionBoolean = conditionBoolean;
            Hidden = hidden;
        }
    }
}
