using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // An enemy as its prefab holds it: a Corgi AI character (controller, health, respawn, animator, touch damage) on the
    // enemies' layer, built inactive so that its scripts wake together once it is placed, as a prefab's do.
    public static class EnemyScene
    {
        // The King's scene, with the King under the name the game's scripts look for; he has the life steal that makes
        // enemies drop blood.
        public static KingScene King()
        {
            var s = Build(new Dictionary<string, object> { ["HaveLifeSteal"] = true });
            s.King.name = "The King";
            return s;
        }

        public static GameObject Body(string name, Vector3 at, int health = 30, bool flies = false)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.layer = LayerMask.NameToLayer("Enemies");
            go.transform.position = at;
            var box = Add<BoxCollider2D>(go);
            box.size = new Vector2(1f, 1f);
            box.isTrigger = true;
            Add<Animator>(go);
            Add<CorgiController>(go);
            Add<Character>(go);
            Add<Health>(go, ("InitialHealth", health), ("MaximumHealth", health));
            Add<AutoRespawn>(go);
            Add<DamageOnTouch>(go, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")), ("DamageCaused", 10));
            if (flies) Add<CharacterFly>(go);
            else Add<CharacterHorizontalMovement>(go);
            return go;
        }

        // A brain state: its actions, and transitions (decision, state when true, state when false).
        public static AIState State(string name, AIAction[] actions, params (AIDecision decision, string whenTrue, string whenFalse)[] transitions)
        {
            var state = new AIState { StateName = name };
            foreach (var a in actions) state.Actions.Add(a);
            foreach (var (d, t, f) in transitions) state.Transitions.Add(new AITransition { Decision = d, TrueState = t, FalseState = f });
            return state;
        }

        public static AIBrain Brain(GameObject go, params AIState[] states)
        {
            var brain = Add<AIBrain>(go);
            brain.States = new List<AIState>(states);
            return brain;
        }

        // Feedbacks as the enemy's prefab holds them; a feedback in them counts its plays, and lasts until stopped.
        public static MMFeedbacks Feedbacks(GameObject parent, string name)
        {
            var go = Child(parent, name);
            Add<PlayCount>(go).FeedbackDuration = 100f;
            return Add<MMFeedbacks>(go);
        }

        // The objects in the scene whose name starts so (copies of a prefab are named after it).
        public static List<GameObject> Named(string start) => Object.FindObjectsOfType<GameObject>().Where(g => g.name.StartsWith(start)).ToList();

        public static int Plays(MMFeedbacks feedbacks) => feedbacks.GetComponent<PlayCount>().Plays;

        public class PlayCount : MMFeedback
        {
            public int Plays;
            protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f) => Plays++;
        }
    }
}
