// Stand-in for Fungus's Block: a named component on the flowchart's object holding an ordered list of commands; executing it
// runs them one after the other, each until it calls Continue.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public class Block : MonoBehaviour
    {
        [SerializeField] protected string blockName = "New Block";
        [SerializeField] protected List<Command> commandList = new List<Command>();

        [NonSerialized] bool executing;
        [NonSerialized] int runId;
        [NonSerialized] int nextIndex = -1;

        public virtual string BlockName { get => blockName; set => blockName = value; }
        public virtual List<Command> CommandList => commandList;
        public virtual Command ActiveCommand { get; protected set; }

        public virtual bool IsExecuting() => executing;

        public virtual Flowchart GetFlowchart() => GetComponent<Flowchart>();

        // Runs the commands from the given index; Flowchart.ExecuteBlock starts it as a coroutine. A command that continues
        // at once lets the next one start in the same frame.
        public virtual IEnumerator Execute(int commandIndex = 0, Action onComplete = null)
        {
            if (executing) yield break;
            executing = true;
            int run = ++runId;
            int index = commandIndex;
            while (index >= 0 && index < commandList.Count)
            {
                var command = commandList[index];
                if (command == null || !command.enabled)
                {
                    index++;
                    continue;
                }
                ActiveCommand = command;
                nextIndex = -1;
                command.ParentBlock = this;
                command.CommandIndex = index;
                command.IsExecuting = true;
                bool failed = false;
                try { command.Execute(); }
                catch (Exception e)
                {
                    Debug.LogException(e, command);
                    failed = true;
                }
                if (failed) Stop();
                while (nextIndex < 0 && executing && run == runId) yield return null;
                if (!executing || run != runId) yield break;
                command.IsExecuting = false;
                index = nextIndex;
            }
            ActiveCommand = null;
            executing = false;
            onComplete?.Invoke();
        }

        internal void Jump(Command command, int index)
        {
            if (executing && command == ActiveCommand) nextIndex = Math.Max(index, 0);
        }

        public virtual void Stop()
        {
            if (!executing) return;
            executing = false;
            runId++;
            var command = ActiveCommand;
            ActiveCommand = null;
            if (command != null)
            {
                command.IsExecuting = false;
                command.OnStopExecuting();
            }
        }

        // Deactivating the flowchart's object ends its coroutines: the block stops with them.
        protected virtual void OnDisable() => Stop();
    }
}
