// Stand-in for the Corgi Engine's AIActionFlyPatrol: flies the character along its MMPath, towards the path's current point.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class AIActionFlyPatrol : AIAction
    {
        public MMPath MmPath;

        protected Character _character;
        protected CharacterFly _characterFly;

        protected override void Initialization()
        {
            base.Initialization();
            _character = GetComponentInParent<Character>();
            _characterFly = _character != null ? _character.GetComponent<CharacterFly>() : GetComponent<CharacterFly>();
            if (MmPath == null) MmPath = GetComponent<MMPath>();
        }

        public override void PerformAction()
        {
            if (_characterFly == null || MmPath == null) return;
            Vector2 towards = MmPath.CurrentPoint() - transform.position;
            _characterFly.SetMove(towards.sqrMagnitude > 1e-6f ? towards.normalized : Vector2.zero);
        }

        public override void OnExitState()
        {
            base.OnExitState();
            if (_characterFly != null) _characterFly.SetMove(Vector2.zero);
        }
    }
}
