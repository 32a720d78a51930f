// Stand-in for the NaughtyAttributes inspector attributes: they only mark fields and methods for the editor.
using System;

namespace NaughtyAttributes
{
    public enum EConditionOperator { And, Or }
    public enum EButtonEnableMode { Always, Editor, Playmode }
    public enum EInfoBoxType { Normal, Warning, Error }
    public enum EColor { Clear, White, Black, Gray, Red, Pink, Orange, Yellow, Green, Blue, Indigo, Violet }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public abstract class NaughtyAttribute : UnityEngine.PropertyAttribute { }

    /// <summary>
    /// Every constructor in this stub ignores its arguments and keeps nothing. In NaughtyAttributes
    /// each attribute stores them for its editor drawer to read, such as the group name that
    /// BoxGroupAttribute keeps as Name.
    /// </summary>
    public class BoxGroupAttribute : NaughtyAttribute { public BoxGroupAttribute(string name = "") { } }
    public class FoldoutAttribute : NaughtyAttribute { public FoldoutAttribute(string name) { } }
    public class LabelAttribute : NaughtyAttribute { public LabelAttribute(string label) { } }
    public class ReadOnlyAttribute : NaughtyAttribute { }
    public class AllowNestingAttribute : NaughtyAttribute { }
    public class ReorderableListAttribute : NaughtyAttribute { }
    public class RequiredAttribute : NaughtyAttribute { public RequiredAttribute(string message = null) { } }
    public class TagAttribute : NaughtyAttribute { }
    public class EnumFlagsAttribute : NaughtyAttribute { }
    public class ShowNonSerializedFieldAttribute : NaughtyAttribute { }
    public class ShowNativePropertyAttribute : NaughtyAttribute { }
    public class MinValueAttribute : NaughtyAttribute { public MinValueAttribute(float minValue) { } public MinValueAttribute(string minValueName) { } }
    public class MaxValueAttribute : NaughtyAttribute { public MaxValueAttribute(float maxValue) { } public MaxValueAttribute(string maxValueName) { } }
    public class MinMaxSliderAttribute : NaughtyAttribute { public MinMaxSliderAttribute(float minValue, float maxValue) { } }
    public class DropdownAttribute : NaughtyAttribute { public DropdownAttribute(string valuesName) { } }
    public class OnValueChangedAttribute : NaughtyAttribute { public OnValueChangedAttribute(string callbackName) { } }
    public class InfoBoxAttribute : NaughtyAttribute { public InfoBoxAttribute(string text, EInfoBoxType type = EInfoBoxType.Normal) { } }
    public class CurveRangeAttribute : NaughtyAttribute { public CurveRangeAttribute(float minX, float minY, float maxX, float maxY, EColor color = EColor.Clear) { } }

    public class ShowIfAttribute : NaughtyAttribute
    {
        public ShowIfAttribute(string condition) { }
        public ShowIfAttribute(EConditionOperator conditionOperator, params string[] conditions) { }
        public ShowIfAttribute(string enumName, object enumValue) { }
    }

    public class HideIfAttribute : NaughtyAttribute
    {
        public HideIfAttribute(string condition) { }
        public HideIfAttribute(EConditionOperator conditionOperator, params string[] conditions) { }
        public HideIfAttribute(string enumName, object enumValue) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : NaughtyAttribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always) { }
    }
}
