// Stand-in for Fungus's Command and CommandInfoAttribute: a command is a component on the flowchart's object that a
// block lists in order; the block calls OnEnter and moves on when the command calls Continue.
using System;
using UnityEngine;

namespace Fungus
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CommandInfoAttribute : Attribute
    {
        public CommandInfoAttribute(string category, string commandName, string helpText, int priority = 0)
        {
            Category = category;
            CommandName = commandName;
            HelpText = helpText;
            Priority = priority;
        }

        public string Category { get; set; }
        public string CommandName { get; set; }
        public string HelpText { get; set; }
        public int Priority { get; set; }
    }

    public abstract class Command : MonoBehaviour
    {
        // The id the editor gives each block and command; localized commands build their string id from it.
        [SerializeField] protected int itemId = -1;

        [NonSerialized] bool continued;

        public virtual int ItemId { get => itemId; set => itemId = value; }
        public virtual Block ParentBlock { get; set; }
        public virtual int CommandIndex { get; set; }
        public virtual bool IsExecuting { get; set; }

        public virtual Flowchart GetFlowchart()
        {
            var flowchart = GetComponent<Flowchart>();
            if (flowchart == null && ParentBlock != null) flowchart = ParentBlock.GetFlowchart();
            return flowchart;
        }

        // Called by the block: runs the command's work.
        public virtual void Execute()
        {
            continued = false;
            OnEnter();
        }

        public virtual void OnEnter()
        {
            Continue();
        }

        public virtual void OnExit() { }

        // Called when the block is stopped while this command runs.
        public virtual void OnStopExecuting() { }

        public virtual void Continue() => Continue(CommandIndex + 1);

        // Ends the command and lets the block go on at the given index (past the end finishes the block).
        public virtual void Continue(int nextCommandIndex)
        {
            if (continued || !IsExecuting) return;
            continued = true;
            OnExit();
            if (ParentBlock != null) ParentBlock.Jump(this, nextCommandIndex);
        }

        public virtual void StopParentBlock()
        {
            OnExit();
            if (ParentBlock != null) ParentBlock.Stop();
        }
    }
}
