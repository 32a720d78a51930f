// Stand-in for Rewired's attributes: the ones on the generated constants (RewiredConsts) that the stand-in reads its
// action and player tables from, and the inspector attribute for action id fields.
using System;
using UnityEngine;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName;
    }
}

namespace Rewired
{
    // Shows an int field as a choice of the actions declared as constants in the given type (editor only).
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdPropertyAttribute : PropertyAttribute
    {
        public Type Type { get; }
        public ActionIdPropertyAttribute(Type type) { Type = type; }
    }
}
