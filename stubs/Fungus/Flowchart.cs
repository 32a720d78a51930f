// Stand-in for Fungus's Flowchart: the blocks and variables are components on its object (as the editor puts them there);
// it executes blocks by name and reads and writes its variables by key.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fungus
{
    public class Flowchart : MonoBehaviour
    {
        [SerializeField] protected string localizationId = "";

        // The id that the localization table uses for this flowchart's texts (its object's name unless set).
        public virtual string LocalizationId { get => string.IsNullOrEmpty(localizationId) ? name : localizationId; set => localizationId = value; }

        /// <summary>
        /// Each call builds a new list from the Variable components on this object, so adding to or
        /// removing from the returned list changes nothing in the flowchart, unlike Fungus, whose
        /// Variables gives the flowchart's own stored list.
        /// </summary>
        public virtual List<Variable> Variables => GetComponents<Variable>().ToList();

        #region Blocks

        public virtual Block FindBlock(string blockName) => GetComponents<Block>().FirstOrDefault(b => b.BlockName == blockName);

        public virtual bool HasBlock(string blockName) => FindBlock(blockName) != null;

        public virtual bool ExecuteBlock(string blockName)
        {
            var block = FindBlock(blockName);
            if (block == null)
            {
                Debug.LogError($"Block {blockName} does not exist in flowchart {name}");
                return false;
            }
            return ExecuteBlock(block);
        }

        public virtual bool ExecuteBlock(Block block, int commandIndex = 0, Action onComplete = null)
        {
            if (block == null)
            {
                Debug.LogError("Block must not be null");
                return false;
            }
            if (block.gameObject != gameObject)
            {
                Debug.LogError($"Block {block.BlockName} is not in flowchart {name}");
                return false;
            }
            if (block.IsExecuting())
            {
                Debug.LogWarning($"Block {block.BlockName} of flowchart {name} is already executing");
                return false;
            }
            return StartCoroutine(block.Execute(commandIndex, onComplete)) != null;
        }

        public virtual void StopBlock(string blockName) => FindBlock(blockName)?.Stop();

        public virtual void StopAllBlocks()
        {
            foreach (var block in GetComponents<Block>()) block.Stop();
        }

        public virtual bool HasExecutingBlocks() => GetComponents<Block>().Any(b => b.IsExecuting());

        public virtual List<Block> GetExecutingBlocks() => GetComponents<Block>().Where(b => b.IsExecuting()).ToList();

        #endregion

        #region Variables

        public virtual Variable GetVariable(string key) => GetComponents<Variable>().FirstOrDefault(v => v.Key == key);

        public virtual T GetVariable<T>(string key) where T : Variable
        {
            var variable = GetVariable(key);
            if (variable is T typed) return typed;
            Debug.LogWarning($"Variable {key} of type {typeof(T).Name} not found in flowchart {name}");
            return null;
        }

        T GetValue<TVar, T>(string key) where TVar : VariableBase<T>
        {
            var variable = GetVariable<TVar>(key);
            return variable != null ? variable.Value : default;
        }

        void SetValue<TVar, T>(string key, T value) where TVar : VariableBase<T>
        {
            var variable = GetVariable<TVar>(key);
            if (variable != null) variable.Value = value;
        }

        public virtual bool GetBooleanVariable(string key) => GetValue<BooleanVariable, bool>(key);
        public virtual void SetBooleanVariable(string key, bool value) => SetValue<BooleanVariable, bool>(key, value);
        public virtual int GetIntegerVariable(string key) => GetValue<IntegerVariable, int>(key);
        public virtual void SetIntegerVariable(string key, int value) => SetValue<IntegerVariable, int>(key, value);
        public virtual float GetFloatVariable(string key) => GetValue<FloatVariable, float>(key);
        public virtual void SetFloatVariable(string key, float value) => SetValue<FloatVariable, float>(key, value);
        public virtual string GetStringVariable(string key) => GetValue<StringVariable, string>(key) ?? "";
        public virtual void SetStringVariable(string key, string value) => SetValue<StringVariable, string>(key, value);

        // Replaces {$key} in a text with the value of the variable of that key.
        public virtual string SubstituteVariables(string input)
        {
            if (string.IsNullOrEmpty(input) || !input.Contains("{$")) return input;
            return System.Text.RegularExpressions.Regex.Replace(input, @"\{\$([^}]+)\}", m =>
            {
                var variable = GetVariable(m.Groups[1].Value);
                return variable != null ? Convert.ToString(variable.GetValue(), System.Globalization.CultureInfo.InvariantCulture) : m.Value;
            });
        }

        #endregion
    }
}
