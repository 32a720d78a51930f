// Stand-in for MoreMountains Tools' MMStateMachine: an enum state with its previous state, and an MMStateChangeEvent
// triggered on each change when TriggerEvents is on.
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMStateChangeEvent<T> where T : struct, IComparable, IConvertible, IFormattable
    {
        public GameObject Target;
        public MMStateMachine<T> TargetStateMachine;
        public T NewState;
        public T PreviousState;

        public MMStateChangeEvent(MMStateMachine<T> stateMachine)
        {
            Target = stateMachine.Target;
            TargetStateMachine = stateMachine;
            NewState = stateMachine.CurrentState;
            PreviousState = stateMachine.PreviousState;
        }

        public static void Trigger(MMStateMachine<T> stateMachine) => MMEventManager.TriggerEvent(new MMStateChangeEvent<T>(stateMachine));
    }


    public class MMStateMachine<T> where T : struct, IComparable, IConvertible, IFormattable
    {
        public bool TriggerEvents { get; set; }
        public GameObject Target;
        public T CurrentState { get; protected set; }
        public T PreviousState { get; protected set; }

        public delegate void OnStateChangeDelegate();
        public OnStateChangeDelegate OnStateChange;

        public MMStateMachine(GameObject target, bool triggerEvents)
        {
            Target = target;
            TriggerEvents = triggerEvents;
        }

        public virtual void ChangeState(T newState)
        {
            if (newState.Equals(CurrentState)) return;
            PreviousState = CurrentState;
            CurrentState = newState;
            OnStateChange?.Invoke();
            if (TriggerEvents) MMStateChangeEvent<T>.Trigger(this);
        }

        public virtual void RestorePreviousState()
        {
            CurrentState = PreviousState;
            OnStateChange?.Invoke();
            if (TriggerEvents) MMStateChangeEvent<T>.Trigger(this);
        }
    }
}
