// Stand-in for the Corgi Engine's AIAction (namespace MoreMountains.Tools): performed each frame while its state is the
// brain's current one, told when the state is entered and left.
using UnityEngine;

namespace MoreMountains.Tools
{
    public abstract class AIAction : MonoBehaviour
    {
        public string Label;

        public bool ActionInProgress { get; set; }

        protected AIBrain _brain;
        protected bool _actionInitialized;

        internal void SetBrain(AIBrain brain) => _brain = brain;

        internal void InitializeFromBrain()
        {
            if (!_actionInitialized) Initialization();
        }

        protected virtual void Start()
        {
            if (_brain == null) _brain = GetComponentInParent<AIBrain>();
            if (!_actionInitialized) Initialization();
        }

        protected virtual void Initialization()
        {
            if (_brain == null) _brain = GetComponentInParent<AIBrain>();
            _actionInitialized = true;
        }

        public abstract void PerformAction();

        public virtual void OnEnterState()
        {
            ActionInProgress = true;
        }

        public virtual void OnExitState()
        {
            ActionInProgress = false;
        }
    }
}
