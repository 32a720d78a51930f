/*
 * Writes a list of key and value entries through ESAsync each time the feedback plays, going
 * through the inspector-built list in order. Each entry either saves a fixed string, bool, int or
 * float under its key, or reads the key's current number and saves it plus an increment. Entries
 * are handled one after another, so two entries with the same key both run and the later one
 * overwrites or builds on the earlier one.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Scripts.Controller.ProgressControllers; 

[FeedbackPath("EasySave/Save Variables")]
public class EasySaveFeedback : MMFeedback
{
    /// <summary>
    /// One inspector entry. The type picks which of the value fields gets saved; the other value
    /// fields stay serialized but hidden.
    /// </summary>
    [System.Serializable]
    private class Variable
    {
        public enum VariableType
        {
            String,
            Bool,
            Int,
            Float,
            IntIncrement,
            FloatIncrement
        }

        public string key;
        public VariableType type;

        [Label("Value")]
        [ShowIf("IsString")]
        [AllowNesting]
        public string stringValue;
        
        [Label("Value")]
        [ShowIf("IsBool")]
        [AllowNesting]
        public bool boolValue;
        
        [Label("Value")]
        [ShowIf("IsInt")]
        [AllowNesting]
        public int intValue;
        
        [Label("Value")]
        [ShowIf("IsFloat")]
        [AllowNesting]
        public float floatValue;
        
        [Label("Increment Value")]
        [ShowIf("IsIntIncrement")]
        [AllowNesting]
        public int intIncrementValue;
        
        [Label("Increment Value")]
        [ShowIf("IsFloatIncrement")]
        [AllowNesting]
        public float floatIncrementValue;

        /// <summary>
        /// These predicates are referenced by name in the ShowIf attributes above, so renaming them
        /// breaks what the inspector shows.
        /// </summary>
        private bool IsString => type == VariableType.String;
        private bool IsBool => type == VariableType.Bool;
        private bool IsInt => type == VariableType.Int;
        private bool IsFloat => type == VariableType.Float;
        private bool IsIntIncrement => type == VariableType.IntIncrement;
        private bool IsFloatIncrement => type == VariableType.FloatIncrement;
    }
	
    [SerializeField, ReorderableList] private List<Variable> variables = new List<Variable>();

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
    {
        if (!Active)
        {
            return;
        }

        foreach (Variable v in variables)
        {
            // Only an exactly empty key is skipped; a null key still reaches the switch.
            if (v.key == string.Empty)
            {
                continue;
            }
            
			switch (v.type)
            {
                case Variable.VariableType.String:
						ESAsync.Save(v.key, v.stringValue);
                    break;
                case Variable.VariableType.Bool:
						ESAsync.Save(v.key, v.boolValue);
                    break;
                case Variable.VariableType.Int:
						ESAsync.Save(v.key, v.intValue);
                    break;
                case Variable.VariableType.Float:
						ESAsync.Save(v.key, v.floatValue);
                    break;
                case Variable.VariableType.IntIncrement:
                    // Loads the stored int with 0 as the second argument, adds the increment and
                    // saves the sum. For example, a loaded 3 with an increment of 2 saves 5.
                    var intValue = ESAsync.Load(v.key,0);
					ESAsync.Save(v.key, (intValue + v.intIncrementValue));
                    break;
                case Variable.VariableType.FloatIncrement:
                    // Works the same way for floats: a loaded 1.5 with an increment of 0.25 saves
                    // 1.75.
                    var floatValue = ESAsync.Load(v.key, 0f);
					ESAsync.Save(v.key, (floatValue + v.floatIncrementValue));
                    break;
            }
        }
    }
}
