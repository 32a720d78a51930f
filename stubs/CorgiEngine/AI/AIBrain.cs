// Stand-in for the Corgi Engine's AI brain (namespace MoreMountains.Tools): states made of actions and transitions; each
// frame the current state's actions are performed and its transitions' decisions evaluated, and a true or false decision
// moves the brain to the named state, calling the exit and enter hooks; time in state and a target.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    [Serializable]
    public class AIActionsList : IEnumerable<AIAction>
    {
        [SerializeField] List<AIAction> array = new List<AIAction>();

        public int Count => array.Count;
        public AIAction this[int index] { get => array[index]; set => array[index] = value; }
        public void Add(AIAction action) => array.Add(action);
        public bool Contains(AIAction action) => array.Contains(action);
        public IEnumerator<AIAction> GetEnumerator() => array.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
    }

    [Serializable]
    public class AITransitionsList : IEnumerable<AITransition>
    {
        [SerializeField] List<AITransition> array = new List<AITransition>();

        public int Count => array.Count;
        public AITransition this[int index] { get => array[index]; set => array[index] = value; }
        public void Add(AITransition transition) => array.Add(transition);
        public IEnumerator<AITransition> GetEnumerator() => array.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
    }

    [Serializable]
    public class AITransition
    {
        public AIDecision Decision;
        public string TrueState;
        public string FalseState;
    }

    [Serializable]
    public class AIState
    {
        public string StateName;
        public AIActionsList Actions = new AIActionsList();
        public AITransitionsList Transitions = new AITransitionsList();

        protected AIBrain _brain;

        public virtual void SetBrain(AIBrain brain)
        {
            _brain = brain;
        }

        public virtual void EnterState()
        {
            foreach (var action in Actions)
                if (action != null) action.OnEnterState();
            foreach (var transition in Transitions)
                if (transition?.Decision != null) transition.Decision.OnEnterState();
        }

        public virtual void ExitState()
        {
            foreach (var action in Actions)
                if (action != null) action.OnExitState();
            foreach (var transition in Transitions)
                if (transition?.Decision != null) transition.Decision.OnExitState();
        }

        public virtual void PerformActions()
        {
            foreach (var action in Actions)
                if (action != null && action.enabled) action.PerformAction();
        }

        // The first transition whose decision leads somewhere moves the brain; the others wait for the next frame.
        public virtual void EvaluateTransitions()
        {
            foreach (var transition in Transitions)
            {
                if (transition?.Decision == null) continue;
                string next = transition.Decision.Decide() ? transition.TrueState : transition.FalseState;
                if (string.IsNullOrEmpty(next)) continue;
                _brain.TransitionToState(next);
                return;
            }
        }
    }

    public class AIBrain : MonoBehaviour
    {
        public List<AIState> States = new List<AIState>();
        public bool BrainActive = true;
        public bool DecisionsEnabled = true;
        public Transform Target;
        public float ActionsFrequency;
        public float DecisionFrequency;

        public AIState CurrentState { get; protected set; }
        public float TimeInThisState { get; set; }

        protected float _lastActionsUpdate;
        protected float _lastDecisionsUpdate;
        protected bool _started;

        protected virtual void Awake()
        {
            foreach (var state in States)
            {
                state.SetBrain(this);
                foreach (var action in state.Actions) if (action != null) action.SetBrain(this);
                foreach (var transition in state.Transitions) if (transition?.Decision != null) transition.Decision.SetBrain(this);
            }
        }

        // The first state is entered on the first frame the brain runs, once every action and decision has started.
        protected virtual void Update()
        {
            if (!BrainActive) return;
            if (!_started)
            {
                _started = true;
                InitializeParts();
                // A state asked for before the first frame is kept; otherwise the brain starts in the first one.
                if (CurrentState == null && States.Count > 0) TransitionToState(States[0].StateName);
                return;
            }
            if (CurrentState == null || Time.timeScale == 0f) return;

            if (Time.time - _lastActionsUpdate >= ActionsFrequency)
            {
                CurrentState.PerformActions();
                _lastActionsUpdate = Time.time;
            }
            if (!BrainActive || CurrentState == null) return;
            if (DecisionsEnabled && Time.time - _lastDecisionsUpdate >= DecisionFrequency)
            {
                CurrentState.EvaluateTransitions();
                _lastDecisionsUpdate = Time.time;
            }
            TimeInThisState += Time.deltaTime;
        }

        public virtual void TransitionToState(string newStateName)
        {
            if (CurrentState != null && CurrentState.StateName == newStateName) return;
            var newState = FindState(newStateName);
            if (newState == null) return;
            CurrentState?.ExitState();
            CurrentState = newState;
            TimeInThisState = 0f;
            CurrentState.EnterState();
        }

        // Gives every action and decision of the states this brain, and initializes those that have not started yet.
        protected virtual void InitializeParts()
        {
            Awake();
            foreach (var state in States)
            {
                foreach (var action in state.Actions) if (action != null) action.InitializeFromBrain();
                foreach (var transition in state.Transitions) if (transition?.Decision != null) transition.Decision.InitializeFromBrain();
            }
        }

        protected virtual AIState FindState(string stateName)
        {
            foreach (var state in States)
                if (state.StateName == stateName) return state;
            return null;
        }
    }
}
