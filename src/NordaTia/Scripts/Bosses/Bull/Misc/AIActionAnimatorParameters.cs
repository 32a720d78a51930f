/*
 * Applies a list of animator parameters set up in the inspector, once each time the AI state is
 * entered. Each entry holds a name, a type and a value for that type. OnValidate turns the names
 * into hashes, and OnEnterState writes each value by hash, or fires the trigger, in list order.
 * When no animator is assigned, the one cached by the base class is used.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class AIActionAnimatorParameters : AIActionBrarolio
{
    [SerializeField] private Animator targetAnimator;

    [SerializeField, ReorderableList]
    private List<Variable> variables = new();

    [Serializable]
    private class Variable
    {
        public string key;
        public VariableType type;

        /// <summary>
        /// ShowIf shows only the value field that matches type; a Trigger entry shows none, since
        /// it carries no value.
        /// </summary>
        [ShowIf(nameof(IsBool)), AllowNesting, Label("Value")]
        public bool boolValue;
        [ShowIf(nameof(IsInt)), AllowNesting, Label("Value")]
        public int intValue;
        [ShowIf(nameof(IsFloat)), AllowNesting, Label("Value")]
        public float floatValue;

        /// <summary>
        /// Only OnValidate fills this, so an entry whose key changes without validation is still
        /// written under its old hash.
        /// </summary>
        [HideInInspector] public int keyHash;

        private bool IsBool => type is VariableType.Bool;
        private bool IsInt => type is VariableType.Int;
        private bool IsFloat => type is VariableType.Float;
        private bool IsTrigger => type is VariableType.Trigger;

        public enum VariableType
        {
            Bool,
            Int,
            Float,
            Trigger
        }
    }

    public void OnValidate()
    {
        foreach (var variable in variables)
        {
            variable.keyHash = Animator.StringToHash(variable.key);
        }
    }

    public override void OnEnterState()
    {
        // The fallback is stored in the field, so later entries and later entries into the state
        // keep using it.
        if (!targetAnimator) targetAnimator = animator;

        foreach (var variable in variables)
        {
            switch (variable.type)
            {
                case Variable.VariableType.Bool:
                    targetAnimator.SetBool(variable.keyHash, variable.boolValue);
                    break;
                case Variable.VariableType.Int:
                    targetAnimator.SetInteger(variable.keyHash, variable.intValue);
                    break;
                case Variable.VariableType.Float:
                    targetAnimator.SetFloat(variable.keyHash, variable.floatValue);
                    break;
                case Variable.VariableType.Trigger:
                    targetAnimator.SetTrigger(variable.keyHash);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
