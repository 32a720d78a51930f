// Stand-in for Fungus's variables: components on the flowchart's object with a key and a value, and the VariableProperty
// attribute that marks a command's variable field.
using System;
using UnityEngine;

namespace Fungus
{
    public abstract class Variable : MonoBehaviour
    {
        [SerializeField] protected string key = "";

        public virtual string Key { get => key; set => key = value; }

        public abstract object GetValue();
    }

    public abstract class VariableBase<T> : Variable
    {
        [SerializeField] protected T value;

        public virtual T Value { get => value; set => this.value = value; }

        public override object GetValue() => value;
    }

    public class BooleanVariable : VariableBase<bool> { }

    public class IntegerVariable : VariableBase<int> { }

    public class FloatVariable : VariableBase<float> { }

    public class StringVariable : VariableBase<string>
    {
        public StringVariable() { value = ""; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class VariablePropertyAttribute : PropertyAttribute
    {
        public VariablePropertyAttribute(params Type[] variableTypes)
        {
            VariableTypes = variableTypes;
        }

        public Type[] VariableTypes { get; set; }
    }
}
