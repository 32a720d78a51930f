using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Tests.Scenes
{
    // What the boss fights of BossUndersea/Wasteland/Mecha/InfiniteSea scenes share: the King's level (KingScene) with the
    // boss difficulty that the game managers' prefab holds out of Boss Rush, the fights' [Serializable] settings, plain
    // objects, and the King's sword: a hit box of his that damages what it touches on the enemies' layers.
    public static class BossArenaScene
    {
        public static KingScene King(Dictionary<string, object> save = null)
        {
            var s = KingScene.Build(save);
            s.Game.BossDifficulty = BossDifficulty.Normal;
            return s;
        }

        // A Boss Rush run of this one boss, in course in its own slot as the pre-fight room's portal leaves it, and the fight's
        // level set as a Boss Rush scene. The manager reads the run back from the slot.
        public static BossRushManager BossRush(KingScene s, BossId id)
        {
            // Unlike BossArena.BossRush, this run has no player info or level name and is always
            // Normal. It leaves the game's BossDifficulty unchanged and puts the manager on a new
            // GameObject.
            ESAsync.SetCurrentSlot(BossRushESAsync.RunSlot);
            var info = new BossRushBossInfo { id = id, diff = BossDifficulty.Normal, config = new SingleBossDiffConfig { bossDifficulty = BossDifficulty.Normal } };
            ESAsync.Save("BossRush", new BossRush { id = id.ToString(), mode = BossRushMode.Single, canHeal = true,
                bossList = new List<BossRushBossInfo> { info } }.ToByteArray());
            s.LevelManager.IsBossRushScene = true;
            return new GameObject("BossRushManager").AddComponent<BossRushManager>();
        }

        /// <summary>
        /// Only the Normal difficulty record is read.
        /// </summary>
        public static int Record(BossId id) => BossRushESAsync.Single.GetRecord(id, BossDifficulty.Normal);

        // A settings object of a fight (public or private nested [Serializable] class), with fields set as the scene sets them;
        // its lists and events are never null, as Unity's serializer gives them.
        public static object New(Type type, params (string field, object value)[] fields)
        {
            // The second argument lets a private parameterless constructor be used; a type without
            // one throws. Only fields still null after construction are filled, so initialisers
            // are kept. Only UnityEvents and List<T> get new instances, not arrays. Private fields
            // declared on base classes are not returned by GetFields.
            var o = Activator.CreateInstance(type, true);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetValue(o) == null && (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType)
                    || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                    f.SetValue(o, Activator.CreateInstance(f.FieldType));
            // The given values are set after the defaults, so they replace them.
            foreach (var (field, value) in fields) KingScene.Set(o, field, value);
            return o;
        }

        public static T New<T>(params (string field, object value)[] fields) => (T)New(typeof(T), fields);

        /// <summary>
        /// An unknown nested name gives a null type, and CreateInstance then throws.
        /// </summary>
        public static object New(Type owner, string nested, params (string field, object value)[] fields) =>
            New(owner.GetNestedType(nested, BindingFlags.Public | BindingFlags.NonPublic), fields);

        // A value of a fight's (private) enum, e.g. the flags of the states it uses.
        public static object Enum(Type owner, string nested, int value) =>
            System.Enum.ToObject(owner.GetNestedType(nested, BindingFlags.Public | BindingFlags.NonPublic), value);

        // An array of a (private) settings type, as the scene's array field holds it.
        public static Array Array(Type owner, string nested, params object[] items)
        {
            var t = owner.GetNestedType(nested, BindingFlags.Public | BindingFlags.NonPublic);
            // Each item must be an instance of the nested type, or SetValue throws.
            var a = System.Array.CreateInstance(t, items.Length);
            for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
            return a;
        }

        public static GameObject Obj(string name, float x, float y, GameObject parent = null, string layer = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            // This is set after SetParent with worldPositionStays false, so x and y are world
            // coordinates, not offsets from the parent.
            go.transform.position = new Vector3(x, y, 0f);
            if (layer != null) go.layer = LayerMask.NameToLayer(layer);
            return go;
        }

        public static T Box<T>(GameObject go, float w, float h, bool trigger = false) where T : Collider2D
        {
            var c = go.AddComponent<T>();
            // A circle gets radius w / 2 and ignores h, so w = 1 gives 0.5. Other collider types
            // only get the trigger flag.
            if (c is BoxCollider2D box) box.size = new Vector2(w, h);
            if (c is CircleCollider2D circle) circle.radius = w / 2f;
            c.isTrigger = trigger;
            return c;
        }

        // The King's sword hits what stands at the target's place for one frame, as his attack's damage area does.
        public static void Hit(Component target, int damage)
        {
            var sword = Obj("KingSwordHit", target.transform.position.x, target.transform.position.y, null, "PlayerProjectiles");
            Box<BoxCollider2D>(sword, 1f, 1f, true);
            // DamageOnTouch's 0.3 s invincibility on the target means two hits closer together
            // than that may not both count.
            KingScene.Add<DamageOnTouch>(sword, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Enemies", "FlyingEnemies", "FixedEnemies")),
                ("DamageCaused", damage), ("InvincibilityDuration", 0.3f), ("Owner", KingVariables._theKing));
            // The box lives for one Step. Destroy only takes effect at the end of the frame.
            EngineLoop.Step();
            UnityEngine.Object.Destroy(sword);
        }

        // The state a fight's controller keeps to itself.
        public static string State(object controller) =>
            controller.GetType().GetField("_currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller).ToString();

        // Hits the target every few frames until the condition holds (a sword swung until the boss gives way).
        public static bool HitUntil(Component target, int damage, Func<bool> done, float maxSeconds)
        {
            // done is checked before each swing, so a condition already met never costs another
            // hit. It is checked again after the 15-step wait, so the loop can end on the same
            // call.
            return EngineLoop.RunUntil(() =>
            {
                if (done()) return true;
                Hit(target, damage);
                EngineLoop.Step(15);
                return done();
            }, maxSeconds);
        }
    }
}
