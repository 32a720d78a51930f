// Stand-in for MoreMountains Tools' MMFollowTarget, with the members this game added to it (the King's minion that follows
// him or his bow): each frame the object moves and turns towards its Target (plus Offset) at the given speeds.
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMFollowTarget : MonoBehaviour
    {
        // The game's bow crosshair option.
        public static bool AimingAid;

        public Transform Target;
        public Vector3 Offset;
        public bool FollowPosition = true;
        public bool FollowRotation = true;
        public float FollowPositionSpeed = 10f;
        public float FollowRotationSpeed = 10f;

        // The game's own: the offset is left out, the minion follows its bow, its boss, its laser light; the minion's animator.
        public bool cancelOffset;
        public bool followingBow;
        public MonoBehaviour kingCopyBossController;
        public GameObject laserLightGeneral;
        public Animator animator;

        static MMFollowTarget() => EngineLoop.ResetHooks.Add(() => AimingAid = false);

        // The game's own: the King's minion (the follower of his bow's minion target) is the one the game reaches as
        // KingVariables._minion.
        protected virtual void Start()
        {
            if (Target != null && Target == BowControllerTarget("minionTarget"))
                CorgiEngine.GameLink.SetStatic("KingVariables", "_minion", this);
        }

        protected virtual void LateUpdate()
        {
            if (Target == null) return;
            if (FollowPosition)
            {
                Vector3 goal = Target.position + (cancelOffset ? Vector3.zero : Offset);
                transform.position = Vector3.Lerp(transform.position, goal, FollowPositionSpeed * Time.deltaTime);
            }
            if (FollowRotation)
                transform.rotation = Quaternion.Slerp(transform.rotation, Target.rotation, FollowRotationSpeed * Time.deltaTime);
        }

        // The game's own: the minion goes back to following the target that the King's bow controller names for it.
        public IEnumerator SetFollowTarget()
        {
            followingBow = false;
            var target = BowControllerTarget("minionTarget");
            if (target != null) Target = target;
            yield break;
        }

        // The game's own: the minion goes to the bow's target while the King aims.
        public IEnumerator SetBowTarget()
        {
            followingBow = true;
            var target = BowControllerTarget("bowTarget");
            if (target != null) Target = target;
            yield break;
        }

        // The game's BowController lives in the game's assembly: its GameObject field is read by name.
        static Transform BowControllerTarget(string fieldName)
        {
            foreach (var c in Engine.Components)
            {
                if (c.m_Destroyed || c.GetType().Name != "BowController" || !c.gameObject.activeInHierarchy) continue;
                var field = c.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field?.GetValue(c) is GameObject go && go != null) return go.transform;
            }
            return null;
        }
    }
}
