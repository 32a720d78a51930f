// Stand-in for the Corgi Engine's AIDecision (namespace MoreMountains.Tools): evaluated by the brain's transitions each
// frame while its state is the current one.
using UnityEngine;

namespace MoreMountains.Tools
{
    public abstract class AIDecision : MonoBehaviour
    {
        public string Label;

        public bool DecisionInProgress { get; set; }

        protected AIBrain _brain;
        protected bool _decisionInitialized;

        internal void SetBrain(AIBrain brain) => _brain = brain;

        internal void InitializeFromBrain()
        {
            if (!_decisionInitialized) Initialization();
        }

        protected virtual void Start()
        {
            if (_brain == null) _brain = GetComponentInParent<AIBrain>();
            if (!_decisionInitialized) Initialization();
        }

        protected virtual void Initialization()
        {
            if (_brain == null) _brain = GetComponentInParent<AIBrain>();
            _decisionInitialized = true;
        }

        public abstract bool Decide();

        public virtual void OnEnterState()
        {
            DecisionInProgress = true;
        }

        public virtual void OnExitState()
        {
            DecisionInProgress = false;
        }
    }
}
