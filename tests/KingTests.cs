/*
 * Drives the King through xUnit facts on a scene that KingScene.Build makes from a dictionary of
 * save entries. Each fact seeds the save, feeds simulated Rewired input through RewiredInput and
 * advances time with EngineLoop.Step (frames) or EngineLoop.Run (seconds). It then asserts on
 * components, animator parameters and values read back from the save through ESAsync. Local
 * helpers build enemies, trigger pickups, throne walks, soul keepers and UI menus, which are
 * filled in while inactive and only then switched on. Each fact closes with NoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using Rewired;
using Scripts.Controller;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>
    /// Inherits GameTest, which supplies the AssertNoErrors, WalkUntil and SaveFolder members used
    /// below.
    /// </summary>
    public class KingTests : GameTest
    {
        /// <summary>
        /// xUnit's per-test output helper, kept so NoErrors can pass it on.
        /// </summary>
        readonly ITestOutputHelper _out;
        public KingTests(ITestOutputHelper o) { _out = o; }

        /// <summary>
        /// Hands the output helper to the inherited AssertNoErrors; every fact calls this last,
        /// after its own asserts.
        /// </summary>
        void NoErrors() => AssertNoErrors(_out);

        // KingTransform fills KingVariables; the Corgi abilities move him from input: walk, jump, dash, wall cling and jump.
        [Fact]
        public void KingMovesFromInput()
        {
            // Dash and wall jump are switched on in the seeded save. The four Assert.Same checks
            // show that building the scene published the King, his Character, skills and bow in
            // KingVariables' static fields.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveDash"] = true, ["HaveWallJump"] = true });
            Assert.Same(s.King, KingVariables._theKing);
            Assert.Same(s.Character, KingVariables._Character);
            Assert.Same(s.Skills, KingVariables._skillController);
            Assert.Same(s.Bow, KingVariables._bowController);

            // Half a second of full right input must carry him past x = 1 and leave him facing
            // right. The axis then returns to zero for 0.3 s before the jump, so the jump does not
            // start from a run.
            RewiredInput.SetAxis("Horizontal", 1f);
            EngineLoop.Run(0.5f);
            Assert.True(s.King.transform.position.x > 1f && s.Character.IsFacingRight);
            RewiredInput.SetAxis("Horizontal", 0f);
            EngineLoop.Run(0.3f);

            // The jump is held 0.3 s and must lift him more than one unit above the height read
            // here. RunUntil then gives him up to 2 s to land, and its false result on timeout
            // fails the assert.
            float ground = s.King.transform.position.y;
            RewiredInput.Hold("Jump");
            EngineLoop.Run(0.3f);
            RewiredInput.Release("Jump");
            Assert.True(s.King.transform.position.y > ground + 1f);
            Assert.True(EngineLoop.RunUntil(() => s.Controller.State.IsGrounded, 2f));

            // One dash press must add more than 2.5 units of x within 0.2 s; the 0.5 s after it
            // leaves a gap before the wall section.
            float x = s.King.transform.position.x;
            RewiredInput.Press("Dash");
            EngineLoop.Run(0.2f);
            Assert.True(s.King.transform.position.x > x + 2.5f);
            EngineLoop.Run(0.5f);

            // A wall to the right: jump against it, cling while falling, then jump away from it.
            var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Platforms") };
            // The wall is centred 3 units right and 5 up with a height of 10, so it spans from the
            // King's current height to 10 above it and stands in the path of a rising jump.
            wall.transform.position = s.King.transform.position + new Vector3(3f, 5f, 0f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 10f);
            // Holding right while pressing jump drives him into the wall, and the movement state
            // must reach WallClinging within 2 s.
            RewiredInput.SetAxis("Horizontal", 1f);
            RewiredInput.Press("Jump");
            Assert.True(EngineLoop.RunUntil(() => s.Character.MovementState.CurrentState == CharacterStates.MovementStates.WallClinging, 2f));
            // A second jump press while clinging must switch the state to WallJumping within two
            // frames and turn him to face left, away from the wall.
            RewiredInput.Press("Jump");
            EngineLoop.Step(2);
            Assert.Equal(CharacterStates.MovementStates.WallJumping, s.Character.MovementState.CurrentState);
            Assert.False(s.Character.IsFacingRight);
            NoErrors();
        }

        // A cutscene's FreezeKingScript stops the King (no control, invulnerable) and frees him; so does the static freeze
        // that the mirror door's cutscene uses.
        [Fact]
        public void CutsceneFreezesStopAndFreeTheKing()
        {
            var s = KingScene.Build();
            var cutscene = new GameObject("Cutscene");
            var freeze = cutscene.AddComponent<FreezeKingScript>();
            // One engine step lets the newly added freeze script run its first frame before
            // FreezeKing is called.
            EngineLoop.Step();

            // While frozen, half a second of full right input must leave x at 0 to two decimals,
            // with the condition ControlledMovement, health invulnerable and pausing blocked.
            freeze.FreezeKing();
            RewiredInput.SetAxis("Horizontal", 1f);
            EngineLoop.Run(0.5f);
            Assert.Equal(0f, s.King.transform.position.x, 2);
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            Assert.True(s.Health.Invulnerable && s.Game.CantPause);

            // After UnFreezeKing the same input moves him past x = 1 within 0.5 s, yet he is still
            // invulnerable. Both invulnerability and the pause block must be gone 1.1 s after
            // unfreezing, so the release leaves a grace window that ends between those two times.
            freeze.UnFreezeKing();
            EngineLoop.Run(0.5f);
            Assert.True(s.King.transform.position.x > 1f);
            Assert.True(s.Health.Invulnerable);
            EngineLoop.Run(0.6f);
            Assert.False(s.Health.Invulnerable || s.Game.CantPause);

            RewiredInput.SetAxis("Horizontal", 0f);
            // The mirror door gets an Animator and its keyControllerBoxCollider before
            // MirrorTransition is called. The King is in ControlledMovement one second in and back
            // to Normal by two seconds.
            var mirror = new GameObject("MirrorDoor");
            mirror.AddComponent<Animator>();
            var door = mirror.AddComponent<MirrorDoorScript>();
            door.keyControllerBoxCollider = mirror.AddComponent<BoxCollider2D>();
            door.MirrorTransition();
            EngineLoop.Run(1f);
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            EngineLoop.Run(1f);
            Assert.Equal(CharacterStates.CharacterConditions.Normal, s.Character.ConditionState.CurrentState);
            NoErrors();
        }

        // Blood in the King's gems as a save holds it: 100 in the open gem and three full loads of 100.
        static Dictionary<string, object> Blood(Dictionary<string, object> more = null)
        {
            // Seeds life steal with a full open gem and three of three loads; SavedBlood reads
            // this as 100 + 3 × 100 = 400.
            var save = new Dictionary<string, object> { ["HaveLifeSteal"] = true, ["CharacterHealing.Resource"] = 100f,
                ["CharacterHealing.MaxLoads"] = 3, ["CharacterHealing.CurrentLoads"] = 3 };
            // Entries in more overwrite base entries with the same key, because the indexer
            // assigns rather than adds. A null more returns the base save alone.
            if (more != null) foreach (var kv in more) save[kv.Key] = kv.Value;
            return save;
        }

        /// <summary>
        /// Counts blood as the open gem's resource plus 100 per load, both read from the save with
        /// 0 for a missing key. The figure therefore shows what was saved, not the live healing
        /// component.
        /// </summary>
        static float SavedBlood() => ESAsync.Load("CharacterHealing.Resource", 0f) + 100f * ESAsync.Load("CharacterHealing.CurrentLoads", 0);

        // The melee skills, each from its button: the basic attack, the charged hard attack, the scythe, the katana slash
        // and the spear dive; each spends its blood and the gems are saved.
        [Fact]
        public void MeleeSkillsSpendAndSaveBlood()
        {
            // Seeds the 400 blood of Blood plus the hard attack, scythe, katana slash and spear
            // attack unlocks.
            var s = KingScene.Build(Blood(new Dictionary<string, object> { ["GotHardAttack"] = true, ["HaveScythe"] = true,
                ["HaveKatanaSlash"] = true, ["HaveSpearAttack"] = true }));
            var animator = s.King.GetComponent<Animator>();

            // A tap of Attack sets the Attack1 animator flag within two frames. Saved blood stays
            // at 400, so the basic attack costs nothing.
            RewiredInput.Press("Attack");
            EngineLoop.Step(2);
            Assert.True(animator.GetBool("Attack1"));
            Assert.Equal(SkillController.Skill.BasicAttack, s.Skills.CurrentSkill);
            EngineLoop.Run(0.5f);
            Assert.Equal(400f, SavedBlood());

            // Holding Attack for 1.2 s and releasing gives the HardAttack skill. Saved blood falls
            // from 400 to 375, a cost of 25.
            RewiredInput.Hold("Attack");
            EngineLoop.Run(1.2f);
            RewiredInput.Release("Attack");
            EngineLoop.Step(2);
            Assert.Equal(SkillController.Skill.HardAttack, s.Skills.CurrentSkill);
            Assert.True(animator.GetBool("HardAttack"));
            Assert.Equal(375f, SavedBlood());
            EngineLoop.Run(1f);

            // The scythe is checked after three frames and costs 20 (375 to 355).
            RewiredInput.Press("ScytheAttack");
            EngineLoop.Step(3);
            Assert.Equal(SkillController.Skill.ScytheAttack, s.Skills.CurrentSkill);
            Assert.True(animator.GetBool("ScytheAttack1"));
            Assert.Equal(355f, SavedBlood());
            EngineLoop.Run(1f);

            // After 0.3 s of holding, the katana charge already puts the King in
            // ControlledMovement. On release a KatanaSlash clone exists and 25 blood is spent (355
            // to 330).
            RewiredInput.Hold("KatanaAttack");
            EngineLoop.Run(0.3f);
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            RewiredInput.Release("KatanaAttack");
            EngineLoop.Step(2);
            Assert.NotNull(GameObject.Find("KatanaSlash(Clone)"));
            Assert.Equal(330f, SavedBlood());
            EngineLoop.Run(1f);

            // The spear dive starts in the air: a 0.3 s jump, then down on the vertical axis and a
            // SpearAttack press. After he lands, a SpearExplosion clone exists and the dive has
            // cost 30 (330 to 300).
            RewiredInput.Hold("Jump");
            EngineLoop.Run(0.3f);
            RewiredInput.Release("Jump");
            RewiredInput.SetAxis("Vertical", -1f);
            RewiredInput.Press("SpearAttack");
            Assert.True(EngineLoop.RunUntil(() => s.Controller.State.IsGrounded, 2f));
            EngineLoop.Step(2);
            Assert.Equal(SkillController.Skill.SpearAttack, s.Skills.CurrentSkill);
            Assert.NotNull(GameObject.Find("SpearExplosion(Clone)"));
            Assert.Equal(300f, SavedBlood());

            // A hit while the katana charges stops the slash and gives the King back his moves.
            EngineLoop.Run(1f);
            RewiredInput.Hold("KatanaAttack");
            EngineLoop.Run(0.3f);
            // The two zeros are the flicker and invincibility durations of Corgi's Health.Damage.
            // The hit lands two frames before the katana release.
            s.Health.Damage(10, new GameObject("Enemy"), 0f, 0f);
            EngineLoop.Step(2);
            RewiredInput.Release("KatanaAttack");
            EngineLoop.Run(0.5f);
            Assert.Equal(CharacterStates.CharacterConditions.Normal, s.Character.ConditionState.CurrentState);
            Assert.False(animator.GetBool("KatanaSlash"));
            NoErrors();
        }

        // The dark portal: held long enough, it opens above the King, spends a saved load and takes him to his last throne.
        [Fact]
        public void DarkPortalSpendsALoadAndTakesTheKingToHisThrone()
        {
            // The save holds two of two portal loads and WOTFTown as the last throne scene. The
            // thrones set on s.Game give WOTFTown entry point 1, which the end of the test
            // expects.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveDarkPortal"] = true, ["DarkPortalMaxLoads"] = 2,
                ["DarkPortalCurrentLoads"] = 2, ["LastThroneScene"] = "WOTFTown" });
            s.Game.thrones = new[] { new KingThrone { sceneName = "PortableThrone", available = true },
                new KingThrone { sceneName = "WOTFTown", available = true, entryPointIndex = 1 } };
            // A Volume tagged MotionBlurVolume is added before the portal is used. The one-second
            // run lets the scene settle before any portal input.
            var volume = new GameObject("MotionBlur") { tag = "MotionBlurVolume" };
            volume.AddComponent<UnityEngine.Rendering.Volume>();
            EngineLoop.Run(1f);

            // Half a second of holding opens no portal, but 1.1 s of holding followed by a release
            // does, so the hold threshold lies between those times. The saved load count falls
            // from 2 to 1 and the King is held in ControlledMovement.
            RewiredInput.Hold("DarkPortal");
            EngineLoop.Run(0.5f);
            Assert.Null(GameObject.Find("DarkPortal(Clone)"));
            EngineLoop.Run(0.6f);
            RewiredInput.Release("DarkPortal");
            EngineLoop.Step(2);
            Assert.NotNull(GameObject.Find("DarkPortal(Clone)"));
            Assert.Equal(1, ESAsync.Load("DarkPortalCurrentLoads", 0));
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            // The active scene must become WOTFTown within six seconds, and the game's point of
            // entry for it must be index 1, that throne's entryPointIndex.
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "WOTFTown", 6f));
            Assert.Equal(1, s.Game.GetPointsOfEntry("WOTFTown").PointOfEntryIndex);
            NoErrors();
        }

        // The dark shield from its button: up for its duration (no knockback), then back after its cooldown; with the
        // auto-parry gem, a hit raises it by itself, with the longer cooldown.
        [Fact]
        public void DarkShieldRisesAndComesBackAfterItsCooldown()
        {
            // The auto-parry perk is already on, but the first half uses the button. The shield's
            // Animator is found on a DarkShield child of the skill controller.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveDarkShield"] = true, ["Perks.AutoParried"] = true });
            var shield = s.Skills.transform.Find("DarkShield").GetComponent<Animator>();
            // Pressed, the shield is taken (DarkShieldAvailable false), its Status parameter reads
            // 1 and knockback immunity is on. One second later Status reads 2 and the immunity is
            // off.
            RewiredInput.Press("DarkShield");
            EngineLoop.Step(2);
            Assert.False(s.Skills.DarkShieldAvailable);
            Assert.Equal(1, shield.GetInteger("Status"));
            Assert.True(s.Health.ImmuneToKnockback);
            EngineLoop.Run(1f);
            Assert.Equal(2, shield.GetInteger("Status"));
            Assert.False(s.Health.ImmuneToKnockback);
            // The shield is not back within 28 s but is back within 2 s more. Counting the second
            // already run, the cooldown ends roughly 29 to 31 s after the press. The restored
            // availability is also written to the save.
            Assert.False(EngineLoop.RunUntil(() => s.Skills.DarkShieldAvailable, 28f));
            Assert.True(EngineLoop.RunUntil(() => s.Skills.DarkShieldAvailable, 2f));
            Assert.True(ESAsync.Load("SkillController.DarkShieldAvailable", false));

            // With the shield available, a hit of 30 takes it on its own and sets Status to 6. It
            // then stays away for 59 s and returns within 2 s more, the longer cooldown.
            s.Health.Damage(30, new GameObject("Enemy"), 0f, 0f);
            Assert.False(s.Skills.DarkShieldAvailable);
            Assert.Equal(6, shield.GetInteger("Status"));
            Assert.False(EngineLoop.RunUntil(() => s.Skills.DarkShieldAvailable, 59f));
            Assert.True(EngineLoop.RunUntil(() => s.Skills.DarkShieldAvailable, 2f));
            NoErrors();
        }

        // With the parry gem, the shield opens a parry window: a hit caught in it (the King still invulnerable from the
        // hit before) is parried, and the shield is back after the short parry cooldown.
        [Fact]
        public void ShieldParriesAHitInItsWindow()
        {
            // The first hit of 30, with half a second of invincibility, takes health from 120 to
            // 90 and leaves the King invulnerable while the shield goes up. With the parry perk,
            // Status reads 3 after the press.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveDarkShield"] = true, ["Perks.ParryShield"] = true });
            var shield = s.Skills.transform.Find("DarkShield").GetComponent<Animator>();
            var enemy = new GameObject("Enemy");
            s.Health.Damage(30, enemy, 0.5f, 0.5f);
            RewiredInput.Press("DarkShield");
            EngineLoop.Step(2);
            Assert.Equal(3, shield.GetInteger("Status"));
            // The second 30 lands inside the window: Status turns to 4, health stays at 90, and
            // the shield is available again within 2.5 s.
            s.Health.Damage(30, enemy, 0.5f, 0.5f);
            EngineLoop.Run(0.2f);
            Assert.Equal(4, shield.GetInteger("Status"));
            Assert.Equal(90, s.Health.CurrentHealth);
            Assert.True(EngineLoop.RunUntil(() => s.Skills.DarkShieldAvailable, 2.5f));
            NoErrors();
        }

        // A potion from its button heals the King, spends a saved load, and waits its cooldown.
        [Fact]
        public void PotionHealsAndSpendsASavedLoad()
        {
            // Four hearts at 60 health and two of two potion loads. One press heals 30 (60 to 90)
            // and saves one load. A press straight after heals nothing while the cooldown runs;
            // after one second a third press heals to 120.
            var s = KingScene.Build(new Dictionary<string, object> { ["PotionMaxLoads"] = 2, ["PotionCurrentLoads"] = 2,
                ["nHearts"] = 4, ["currentHealth"] = 60 });
            Assert.Equal(60, s.Health.CurrentHealth);
            RewiredInput.Press("Potion");
            var pp = ReInput.players.GetPlayer(0);
            EngineLoop.Step(1);

            EngineLoop.Step(1);
            Assert.Equal(90, s.Health.CurrentHealth);
            Assert.Equal(1, ESAsync.Load("PotionCurrentLoads", 0));
            RewiredInput.Press("Potion");
            EngineLoop.Step(2);
            Assert.Equal(90, s.Health.CurrentHealth);
            EngineLoop.Run(1f);
            RewiredInput.Press("Potion");
            EngineLoop.Step(2);
            Assert.Equal(120, s.Health.CurrentHealth);
            // The default of 1 makes this assert fail when the key is missing, so the 0 must come
            // from the save.
            Assert.Equal(0, ESAsync.Load("PotionCurrentLoads", 1));
            NoErrors();
        }

        /// <summary>
        /// Builds a bare enemy on the Enemies layer with a 1 × 2 box collider and a Health whose
        /// initial, maximum and current values all equal health (100 unless given).
        /// </summary>
        static Health Enemy(Vector3 position, int health = 100)
        {
            var enemy = new GameObject("Enemy") { layer = LayerMask.NameToLayer("Enemies") };
            enemy.transform.position = position;
            enemy.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
            var h = enemy.AddComponent<Health>();
            h.InitialHealth = h.MaximumHealth = h.CurrentHealth = health;
            return h;
        }

        // The bow: held, the King aims in bullet time; released, the light arrow flies and damages the enemy it reaches; the
        // shot uses an arrow that reloads after its cooldown; the switch button selects the crystal arrow, saved.
        [Fact]
        public void BowShootsAnArrowThatDamagesAnEnemy()
        {
            // Two arrows, with the light and crystal arrows unlocked; the enemy stands 8 units to
            // the right. The joystick is set as the last active controller before aiming.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveBow"] = true, ["NumberOfArrows"] = 2,
                ["HaveLightArrow"] = true, ["HaveCrystalArrow"] = true });
            var enemy = Enemy(new Vector3(8f, 1f, 0f));
            RewiredInput.SetLastActiveController(ControllerType.Joystick);

            // Held for three frames, the bow aims and the time scale falls to 0.2. Released, the
            // time scale is back to 1.
            RewiredInput.Hold("Bow");
            EngineLoop.Step(3);
            Assert.True(s.Bow.IsAiming);
            Assert.Equal(0.2f, Time.timeScale, 3);
            RewiredInput.Release("Bow");
            EngineLoop.Step(2);
            Assert.False(s.Bow.IsAiming);
            Assert.Equal(1f, Time.timeScale);
            // The floored cooldowns read 0 and 1: the spent arrow's cooldown has restarted while
            // the other is still at 1. Both reach 1 again within 2 s.
            Assert.Equal(new[] { 0f, 1f }, s.Bow.CoolDowns.Select(c => Mathf.Floor(c)));
            // Skip(1) drops the first Animator returned, the one on Minion itself when it has one,
            // leaving its children. Only the middle child is visible.
            var minionArrows = GameObject.Find("Minion").GetComponentsInChildren<Animator>().Skip(1).ToArray();
            Assert.Equal(new[] { false, true, false }, minionArrows.Select(a => a.GetBool("visible")));
            // The light arrow takes the enemy from 100 to 90, 10 damage.
            Assert.True(EngineLoop.RunUntil(() => enemy.CurrentHealth < 100, 1f));
            Assert.Equal(90, enemy.CurrentHealth);
            Assert.True(EngineLoop.RunUntil(() => s.Bow.CoolDowns.All(c => c >= 1f), 2f));

            // SwitchArrow moves the selection to index 1, and that index is saved.
            RewiredInput.Press("SwitchArrow");
            EngineLoop.Step(2);
            Assert.Equal(1, s.Bow.SelectedArrowIndex);
            Assert.Equal(1, ESAsync.Load("BowController.CurrentArrowIndex", 0));
            NoErrors();
        }

        // Aims right with the pad and shoots: the bow held for a few frames, then released.
        static void Shoot(int aimFrames = 3, System.Action whileAiming = null)
        {
            // whileAiming runs after the aim frames and before the release, so any input it gives
            // happens while the bow is drawn.
            RewiredInput.SetLastActiveController(ControllerType.Joystick);
            RewiredInput.Hold("Bow");
            EngineLoop.Step(aimFrames);
            whileAiming?.Invoke();
            RewiredInput.Release("Bow");
            EngineLoop.Step(2);
        }

        // The crystal arrow nails itself in a wall; the arrow button teleports the King to it, through a checkpoint that
        // becomes the level's current one.
        [Fact]
        public void CrystalArrowTeleportsTheKingToIt()
        {
            // One arrow, with the crystal arrow preselected through saved index 1. The wall's left
            // face is at x = 11.5 (centre 12, width 1). The tagged checkpoint at x = 6 lies
            // between the King and the wall.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveBow"] = true, ["NumberOfArrows"] = 1,
                ["HaveCrystalArrow"] = true, ["BowController.CurrentArrowIndex"] = 1 });
            var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Platforms") };
            wall.transform.position = new Vector3(12f, 3f, 0f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 8f);
            var checkpoint = new GameObject("Checkpoint") { tag = "NoArrowCollision" };
            checkpoint.transform.position = new Vector3(6f, 1f, 0f);
            checkpoint.AddComponent<BoxCollider2D>().size = new Vector2(1f, 4f);
            var cp = checkpoint.AddComponent<CheckPoint>();

            Shoot();
            var arrow = Object.FindObjectOfType<NewCrystalArrowController>();
            Assert.NotNull(arrow);
            Assert.True(EngineLoop.RunUntil(() => arrow.IsNailed, 1f));
            // Within 0.3 s of ArrowAction the King must stand between x = 9 and the wall face at
            // 11.5, the checkpoint must be the level's current one, and the arrow must be gone.
            RewiredInput.Press("ArrowAction");
            EngineLoop.Run(0.3f);
            Assert.InRange(s.King.transform.position.x, 9f, 11.5f);
            Assert.Same(cp, s.LevelManager.CurrentCheckPoint);
            // Unity's overloaded == reports a destroyed object as null while the C# reference
            // remains, which is why this check is not Assert.Null.
            Assert.True(arrow == null);
            NoErrors();
        }

        // The dark arrow (a bouncing missile) and the blood arrow, charged two levels while aiming, damage the enemy they
        // reach; the blood arrow spends its blood, saved.
        [Fact]
        public void DarkAndBloodArrowsDamageTheEnemy()
        {
            // Blood's 400 plus two arrows with the light, dark and blood arrows; the enemy has 200
            // health.
            var s = KingScene.Build(Blood(new Dictionary<string, object> { ["HaveBow"] = true, ["NumberOfArrows"] = 2,
                ["HaveLightArrow"] = true, ["HaveDarkArrow"] = true, ["HaveBloodArrow"] = true }));
            var enemy = Enemy(new Vector3(8f, 1f, 0f), 200);
            Shoot();
            // The first shot fires a bouncing missile, which takes the enemy from 200 to 185, 15
            // damage.
            Assert.NotNull(Object.FindObjectOfType<ArrowBouncingMissileController>());
            Assert.True(EngineLoop.RunUntil(() => enemy.CurrentHealth == 185, 1f));
            EngineLoop.Run(0.5f);

            // Two BloodArrow presses during the aim, then four frames, charge the blood arrow to
            // bloodLevel 2. It deals 40 and costs 50 blood (400 to 350).
            Shoot(3, () =>
            {
                RewiredInput.Press("BloodArrow");
                RewiredInput.Press("BloodArrow");
                EngineLoop.Step(4);
            });
            Assert.Equal(350f, SavedBlood());
            var blood = GameObject.Find("BloodArrow(Clone)");
            Assert.Equal(2, blood.GetComponent<Animator>().GetInteger("bloodLevel"));
            Assert.Equal(40, blood.GetComponent<DamageOnTouch>().DamageCaused);
            NoErrors();
        }

        // Fire and frost arrows shot from the bow's light slot: the fire arrow bursts on the enemy, the frost arrow
        // freezes it for a while.
        [Fact]
        public void FireAndFrostArrowsHitTheEnemy()
        {
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveBow"] = true, ["NumberOfArrows"] = 2, ["HaveLightArrow"] = true });
            var enemy = Enemy(new Vector3(8f, 1f, 0f), 200);
            // The enemy also gets a Character so that its condition can be read as Frozen and back
            // to Normal.
            var foe = enemy.gameObject.AddComponent<Character>();

            // Builds an arrow from EngineLoop.Prefab on the PlayerProjectiles layer with a
            // kinematic body, a trigger box and an Animator; the callers add the damage and
            // controller parts.
            GameObject Prefab(string name)
            {
                var arrow = EngineLoop.Prefab(name);
                arrow.layer = LayerMask.NameToLayer("PlayerProjectiles");
                arrow.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                arrow.AddComponent<BoxCollider2D>().isTrigger = true;
                arrow.AddComponent<Animator>();
                return arrow;
            }
            // The fire arrow itself deals no damage. Its Burst child has a trigger circle of
            // radius 2 that deals 25 to the Enemies layer. The frost arrow deals 5 itself and
            // freezes for one second.
            var fire = Prefab("FireArrow");
            var burst = KingScene.Child(fire, "Burst");
            var circle = burst.AddComponent<CircleCollider2D>();
            circle.isTrigger = true;
            circle.radius = 2f;
            KingScene.Add<DamageOnTouch>(burst, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Enemies")), ("DamageCaused", 25));
            KingScene.Add<FireArrowController>(fire, ("speed", 30f), ("lifeTime", 2f), ("lifeTimeNailed", 1f));
            var frost = Prefab("FrostArrow");
            KingScene.Add<DamageOnTouch>(frost, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Enemies")), ("DamageCaused", 5));
            KingScene.Add<FrostArrowController>(frost, ("speed", 30f), ("lifeTime", 2f), ("freezeTimeEnemy", 1f));

            // Both arrow slots are replaced by fire then frost. The shot takes the enemy from 200
            // to 175 through the burst and sets the fire arrow's status to 1.
            KingScene.Set(s.Bow, "arrows", new[] { fire, frost });
            Shoot();
            Assert.True(EngineLoop.RunUntil(() => enemy.CurrentHealth == 175, 1f));
            Assert.Equal(1, GameObject.Find("FireArrow(Clone)").GetComponent<Animator>().GetInteger("status"));
            Object.FindObjectOfType<FireArrowController>().DestroyObject(); // the end of its burst clip
            EngineLoop.Run(0.5f);

            // With frost in both slots, whichever slot fires is frost: 175 to 170, the foe Frozen
            // two frames later, and Normal again after 1.1 s, past its one-second freeze time.
            KingScene.Set(s.Bow, "arrows", new[] { frost, frost });
            Shoot();
            Assert.True(EngineLoop.RunUntil(() => enemy.CurrentHealth == 170, 1f));
            EngineLoop.Step(2);
            Assert.Equal(CharacterStates.CharacterConditions.Frozen, foe.ConditionState.CurrentState);
            EngineLoop.Run(1.1f);
            Assert.Equal(CharacterStates.CharacterConditions.Normal, foe.ConditionState.CurrentState);
            NoErrors();
        }

        /// <summary>
        /// Adds the given component to a new object at position with a trigger box, the setup that
        /// the pickups below rely on.
        /// </summary>
        static T Item<T>(string name, Vector3 position) where T : Component
        {
            var item = new GameObject(name);
            item.transform.position = position;
            var box = item.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            return item.AddComponent<T>();
        }

        // The HUD hearts follow the King's health; three heart pieces picked make a new heart: more health, saved.
        [Fact]
        public void HeartsFollowHealthAndHeartPiecesMakeANewHeart()
        {
            // Four hearts of 30 each, full at 120. A hit of 60 leaves 60; the first four HUD
            // hearts' heart parameters read 0, 0, 2, 2 and the fifth stays hidden.
            var s = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4, ["currentHealth"] = 120 });
            var hearts = KingVariables._hudHearts.Select(h => h.GetComponent<Animator>()).ToArray();
            s.Health.Damage(60, new GameObject("Enemy"), 0f, 0f);
            EngineLoop.Step();
            Assert.Equal(new[] { 0, 0, 2, 2 }, hearts.Take(4).Select(h => h.GetInteger("heart")));
            Assert.False(hearts[4].gameObject.activeSelf);

            // Three pieces sit at x = 2, 3 and 4. Walking right for 0.6 s picks them all, the
            // piece count wraps back to 0 and the saved total is 3.
            for (int i = 0; i < 3; i++) Item<HeartPieceItem>("HeartPiece", new Vector3(2f + i, 1f, 0f));
            RewiredInput.SetAxis("Horizontal", 1f);
            EngineLoop.Run(0.6f);
            RewiredInput.SetAxis("Horizontal", 0f);
            Assert.Equal(0, s.Hearts.CurrentHeartPieces);
            Assert.Equal(3, ESAsync.Load("TotalHeartPiecesPicked", 0));
            // Three seconds on, the fifth heart is in place: maximum and current health are both
            // 150 (5 × 30), the fifth HUD heart shows and both counts are saved. The earlier 60
            // damage is gone, so the new heart also refills health.
            EngineLoop.Run(3f);
            Assert.Equal(150, s.Health.MaximumHealth);
            Assert.Equal(150, s.Health.CurrentHealth);
            Assert.True(hearts[4].gameObject.activeSelf);
            Assert.Equal(5, ESAsync.Load("nHearts", 0));
            Assert.Equal(150, ESAsync.Load("currentHealth", 0));
            NoErrors();
        }

        // At the most hearts, ten, three more heart pieces make no new heart.
        [Fact]
        public void AtTheMostHeartsHeartPiecesMakeNoNewHeart()
        {
            // Ten hearts at 300 health. The same three pieces are picked up, yet maximum health
            // and the saved heart count stay at 300 and 10.
            var s = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 10, ["currentHealth"] = 300 });
            for (int i = 0; i < 3; i++) Item<HeartPieceItem>("HeartPiece", new Vector3(2f + i, 1f, 0f));
            RewiredInput.SetAxis("Horizontal", 1f);
            EngineLoop.Run(0.6f);
            RewiredInput.SetAxis("Horizontal", 0f);
            EngineLoop.Run(3f);
            Assert.Equal(300, s.Health.MaximumHealth);
            Assert.Equal(10, ESAsync.Load("nHearts", 0));
            NoErrors();
        }

        // Holding the heal button, the King spends a gem of blood for a heart (saved); blood drops refill the gems.
        [Fact]
        public void HealingSpendsBloodAndBloodDropsRefillIt()
        {
            // One load plus 50 in the open gem, four hearts at 60. Held for 0.4 s nothing heals;
            // by 0.6 s one heart (30) is restored and the saved load count is 0. A further second
            // of holding heals no more, with no load left.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveLifeSteal"] = true, ["CharacterHealing.Resource"] = 50f,
                ["CharacterHealing.MaxLoads"] = 1, ["CharacterHealing.CurrentLoads"] = 1, ["nHearts"] = 4, ["currentHealth"] = 60 });
            RewiredInput.Hold("Heal");
            EngineLoop.Run(0.4f);
            Assert.Equal(60, s.Health.CurrentHealth);
            EngineLoop.Run(0.2f);
            Assert.Equal(90, s.Health.CurrentHealth);
            // The default of −1 makes this assert fail if the key is missing.
            Assert.Equal(0, ESAsync.Load("CharacterHealing.CurrentLoads", -1));
            EngineLoop.Run(1f);
            Assert.Equal(90, s.Health.CurrentHealth);
            RewiredInput.Release("Heal");

            // The drop adds 60 to the 50 left in the gem: 110 fills one load of 100 and leaves 10,
            // which both the component and the save show. The drop's object is deactivated once
            // taken.
            var drop = Item<HealingShardItem>("BloodDrop", new Vector3(0.5f, 1f, 0f));
            KingScene.Set(drop, "healingResourceAmount", 60);
            drop.gameObject.AddComponent<Rigidbody2D>();
            EngineLoop.Step(3);
            Assert.False(drop.gameObject.activeSelf);
            Assert.Equal(1, s.Healing.CurrentHealingLoads);
            Assert.Equal(10f, ESAsync.Load("CharacterHealing.Resource", 0f));
            Assert.Equal(1, ESAsync.Load("CharacterHealing.CurrentLoads", 0));
            NoErrors();
        }

        // The King's death is counted and saved; with no throne rested at, he comes back alive at the level's current
        // checkpoint.
        [Fact]
        public void KingDeathIsCountedAndHeRespawnsAtTheCheckpoint()
        {
            // The King at x = 20 takes 200 against 120 health: he is Dead at once and the death
            // counter is saved as 1. Within 3 s he is alive again near x = 0 with the full 120,
            // not where he died.
            var s = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4, ["currentHealth"] = 120 });
            s.King.transform.position = new Vector3(20f, 1f, 0f);
            s.Health.Damage(200, new GameObject("Enemy"), 0f, 0f);
            Assert.Equal(CharacterStates.CharacterConditions.Dead, s.Character.ConditionState.CurrentState);
            Assert.Equal(1, ESAsync.Load("Progress.deathCounter", 0));
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth > 0, 3f));
            Assert.Equal(0f, s.King.transform.position.x, 1);
            Assert.Equal(120, s.Health.CurrentHealth);
            Assert.Equal(CharacterStates.CharacterConditions.Normal, s.Character.ConditionState.CurrentState);
            NoErrors();
        }

        // Walks the King until he is at a throne (or, with `at` false, until he has left it).
        static bool WalkToThrone(KingScene s, bool at = true)
        {
            // WalkUntil gets a direction of +1 to reach the throne and −1 to leave it. The extra
            // 0.3 s runs after the walk, and WalkUntil's result is returned.
            var arrived = WalkUntil(() => s.Game.inThrone == at, at ? 1f : -1f);
            EngineLoop.Run(0.3f);
            return arrived;
        }

        // Resting at a throne makes it his last throne and saves the game there; he is at the throne until he walks off,
        // and after a death he comes back at it.
        [Fact]
        public void ThroneSavesTheGameAndTheKingComesBackThereAfterDeath()
        {
            // throne: true builds a throne into the scene. Reaching it makes it the last throne
            // checkpoint and marks the first throne available. It also saves the slot 0 file with
            // the level as both last throne and current scene, entry point 2, and the throne
            // discovered.
            var s = KingScene.Build(new Dictionary<string, object> { ["nHearts"] = 4 }, throne: true);
            Assert.True(WalkToThrone(s));
            Assert.Same(s.Throne, s.Game.LastThroneCheckPoint);
            Assert.True(s.Game.thrones[0].available);
            Assert.True(Tests.Scenes.SaveScene.Saved());
            // ES3File reads the save file from SaveFolder directly rather than through ESAsync.
            var file = new ES3File(SaveFolder + "/savefile0.save", true);
            Assert.Equal((KingScene.Level, KingScene.Level, 2, true), (file.Load("LastThroneScene", ""), file.Load("ActualSceneName", ""),
                file.Load("ActualSceneEntryPoint", 0), file.Load("Throne.Discovered." + KingScene.Level, false)));

            // After walking off, a lethal hit brings him back near x = 6, at the throne, and two
            // frames later he counts as at the throne again.
            Assert.True(WalkToThrone(s, false));
            s.Health.Damage(200, new GameObject("Enemy"), 0f, 0f);
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth > 0, 3f));
            Assert.Equal(6f, s.King.transform.position.x, 1);
            EngineLoop.Step(2);
            Assert.True(s.Game.inThrone);
            NoErrors();
        }

        // An enemy that keeps the King's soul when it kills him.
        static CharacterSoulContainer SoulKeeper(Vector3 position, string key)
        {
            // With DestroyOnDeath off, the enemy's object stays after Kill, so its HasSoul can
            // still be read. The fileKey is the value the save records as CharacterSoul.Container.
            var enemy = Enemy(position);
            enemy.DestroyOnDeath = false;
            KingScene.Set(enemy.gameObject.AddComponent<CharacterSoulContainer>(), "fileKey", key);
            return enemy.GetComponent<CharacterSoulContainer>();
        }

        // Killed by an enemy, the King loses his soul with his dark matter: the enemy keeps it (saved); killing that enemy
        // gives it back.
        [Fact]
        public void SoulLostToAnEnemyComesBackWhenItDies()
        {
            // 500 dark matter and 120 health. The keeper sits 0.5 units from the King with a
            // trigger box and a DamageOnTouch of 120 on the Player layer, so one touch kills.
            var s = KingScene.Build(new Dictionary<string, object> { ["DarkMatter.CurrentDarkMatter"] = 500, ["nHearts"] = 4,
                ["currentHealth"] = 120 });
            Assert.Equal(500, s.Game.currentDarkMatter);
            var keeper = SoulKeeper(new Vector3(0.5f, 1f, 0f), "UnderseaFortressA1-7");
            keeper.GetComponent<BoxCollider2D>().isTrigger = true;
            KingScene.Add<DamageOnTouch>(keeper.gameObject, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")), ("DamageCaused", 120));
            // After the death the soul is on the keeper, and the keeper's key and the 500 are
            // saved under CharacterSoul. Current dark matter is 0 both in the save and in the
            // game, and the healing loads are broken.
            Assert.True(EngineLoop.RunUntil(() => !s.Soul.HasSoul, 1f));
            Assert.True(keeper.HasSoul);
            Assert.Equal("UnderseaFortressA1-7", ESAsync.Load("CharacterSoul.Container", ""));
            Assert.Equal(500, ESAsync.Load("CharacterSoul.DarkMatter", 0));
            Assert.Equal(0, ESAsync.Load("DarkMatter.CurrentDarkMatter", -1));
            Assert.Equal(0, s.Game.currentDarkMatter);
            Assert.True(s.Healing.BrokenLoads);
            // The DamageOnTouch is removed before the 2.5 s run, so the keeper cannot hit the
            // respawned King.
            Object.Destroy(keeper.GetComponent<DamageOnTouch>());
            EngineLoop.Run(2.5f);

            // Killing the keeper returns the soul and the 500 at once, deletes both CharacterSoul
            // keys and mends the healing loads.
            keeper.GetComponent<Health>().Kill();
            Assert.True(s.Soul.HasSoul && !keeper.HasSoul);
            Assert.Equal(500, s.Game.currentDarkMatter);
            Assert.Equal(500, ESAsync.Load("DarkMatter.CurrentDarkMatter", 0));
            Assert.False(ESAsync.KeyExists("CharacterSoul.Container") || ESAsync.KeyExists("CharacterSoul.DarkMatter"));
            Assert.False(s.Healing.BrokenLoads);
            NoErrors();
        }

        // A soul saved as kept by an enemy is on that enemy again when the level loads, and comes back when it dies.
        [Fact]
        public void SavedSoulIsKeptByItsEnemyAfterALoad()
        {
            // The save alone says that a keeper with key UnderseaFortressA1-7 in this level holds
            // 300 dark matter. Of the two keepers, only the one with the matching key takes the
            // soul after a step, and killing it gives the King the 300.
            var s = KingScene.Build(new Dictionary<string, object> { ["CharacterSoul.DarkMatter"] = 300,
                ["CharacterSoul.Container"] = "UnderseaFortressA1-7", ["CharacterSoul.SoulScene"] = KingScene.Level });
            var keeper = SoulKeeper(new Vector3(10f, 1f, 0f), "UnderseaFortressA1-7");
            var other = SoulKeeper(new Vector3(-10f, 1f, 0f), "UnderseaFortressA1-8");
            EngineLoop.Step();
            Assert.False(s.Soul.HasSoul);
            Assert.True(keeper.HasSoul && !other.HasSoul);
            keeper.GetComponent<Health>().Kill();
            Assert.True(s.Soul.HasSoul);
            Assert.Equal(300, s.Game.currentDarkMatter);
            NoErrors();
        }

        /// <summary>
        /// Creates a TextMeshProUGUI on a new UI child of parent. When a key is given, a
        /// TMProLocalizable is wired to that text with the key as its fileKey.
        /// </summary>
        static TMPro.TextMeshProUGUI Text(GameObject parent, string name, string localizedKey = null)
        {
            var text = KingScene.Add<TMPro.TextMeshProUGUI>(KingScene.Ui(parent, name));
            if (localizedKey != null) KingScene.Add<TMProLocalizable>(text.gameObject, ("fileKey", localizedKey), ("tmpText", text));
            return text;
        }

        // The skill tree menu of the pause menu, closed (its script off): the start node and the dash node joined by a path.
        static AbilityTreeHUD AbilityTree()
        {
            // A localization table in CSV with standard and English columns. The #0# in Tree.Left
            // is filled with the points left, which the test later reads as "Left 1".
            var csv = "Key,Description,Standard,en\nTree.Used,,Used #0#,Used #0#\nTree.Left,,Left #0#,Left #0#\n";
            KingScene.Add<Fungus.Localization>(new GameObject("Localization"), ("localizationFile", new TextAsset(csv)), ("activeLanguage", "en"));
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var menu = new GameObject("AbilityTree");
            // The menu stays inactive while its children and components are added, so Unity runs
            // their Awake only at SetActive(true), after the values given to KingScene.Add are in
            // place.
            menu.SetActive(false);
            menu.AddComponent<RectTransform>();
            var zoom = KingScene.Ui(menu, "Zoom");
            var tree = KingScene.Ui(zoom, "Tree");
            // Places a node at x along the tree's row with a Button and an Animator; initial marks
            // the starting node.
            AbilityTreeNode Node(string name, KingPerks.PerkId perk, float x, bool initial)
            {
                var node = KingScene.Ui(tree, name);
                node.transform.localPosition = new Vector3(x, 0f, 0f);
                node.AddComponent<UnityEngine.UI.Button>();
                node.AddComponent<Animator>();
                return KingScene.Add<AbilityTreeNode>(node, ("perk", perk), ("initial", initial));
            }
            // Start sits at 0 and DashCD1 at 100 to its right, joined by one path from start to
            // dash. The three lock animators fill the HUD's path lock fields.
            var start = Node("Start", KingPerks.PerkId.Start, 0f, true);
            var dash = Node("DashCD1", KingPerks.PerkId.DashCD1, 100f, false);
            var path = KingScene.Ui(tree, "Path");
            path.AddComponent<Animator>();
            KingScene.Add<AbilityTreePath>(path, ("fromNode", start), ("toNode", dash));
            var locks = new[] { "ArrowLock", "BloodLock", "DamageLock" }.Select(n => KingScene.Ui(menu, n).AddComponent<Animator>()).ToArray();
            var hud = KingScene.Add<AbilityTreeHUD>(menu, ("zoomObject", zoom.GetComponent<RectTransform>()), ("tree", tree.GetComponent<RectTransform>()),
                ("crosshair", KingScene.Ui(menu, "Crosshair").GetComponent<RectTransform>()), ("navigationZoom", 1f), ("freeLookZoom", 0.5f),
                ("navigationMoveSpeed", 1000f), ("navigationFocusMoveSpeed", 1000f),
                ("toolTip", Text(menu, "ToolTip")), ("toolTipTitle", Text(menu, "Title")), ("toolTipResetPerks", Text(menu, "Reset")),
                ("abilityPointsUsed", Text(menu, "Used", "Tree.Used")), ("abilityPointsLeft", Text(menu, "Left", "Tree.Left")),
                ("darkMatterAmount", Text(menu, "DM")), ("darkMatterPercent", Text(menu, "DMPercent")), ("meleeDamageText", Text(menu, "Melee")),
                ("rangedDamageText", Text(menu, "Ranged")), ("critRateText", Text(menu, "CritRate")), ("critDamageText", Text(menu, "CritDamage")),
                ("bloodCostText", Text(menu, "BloodCost")), ("resetPerks", KingScene.Ui(menu, "ResetPerks")),
                ("popUpFirstTimeSkills", KingScene.Ui(menu, "PopUp")), ("WarningOnlyThrone", KingScene.Ui(menu, "Warning")),
                ("cost1", KingScene.Ui(menu, "Cost1")), ("cost2", KingScene.Ui(menu, "Cost2")), ("cost3", KingScene.Ui(menu, "Cost3")),
                ("equipped", KingScene.Ui(menu, "Equipped")), ("arrowPathLock", locks[0]), ("bloodPathLock", locks[1]),
                ("damagePathLock", locks[2]), ("toolTipTemplate", "#0# #1# #2#"));
            // The HUD script is disabled before the menu is activated, so the tree stays closed
            // until the test enables it.
            hud.enabled = false;
            menu.SetActive(true);
            return hud;
        }

        // In the skill tree the King spends an ability point on the perk next to one he has: it is saved and shortens his
        // dash's cooldown; at a throne, resetting the tree refunds it.
        [Fact]
        public void AbilityTreeAcquiresAPerkThatChangesTheKing()
        {
            // Two ability points and the dash, with a throne in the scene. The dash cooldown is
            // read before any perk is bought.
            var s = KingScene.Build(new Dictionary<string, object> { ["DarkMatter.CurrentAbilityPoints"] = 2, ["HaveDash"] = true }, throne: true);
            var dash = s.King.GetComponent<CharacterDash>();
            float cooldown = dash.DashCooldown;
            var tree = AbilityTree();
            // One step runs with the HUD off; it is then enabled and runs two frames before any
            // input.
            EngineLoop.Step();
            tree.enabled = true;
            EngineLoop.Step(2);

            // Right on UIHorizontal for two frames moves from Start to DashCD1, and UISubmit buys
            // it. The perk is acquired and saved, one point is left, the dash cooldown is 0.233
            // shorter, and the Left text reads "Left 1".
            RewiredInput.SetAxis("UIHorizontal", 1f);
            EngineLoop.Step(2);
            RewiredInput.SetAxis("UIHorizontal", 0f);
            RewiredInput.Press("UISubmit");
            EngineLoop.Step(2);
            Assert.True(KingPerks.Perks[KingPerks.PerkId.DashCD1].Acquired);
            Assert.True(ESAsync.Load("Perks.DashCD1", false));
            Assert.Equal(1, ESAsync.Load("DarkMatter.CurrentAbilityPoints", 0));
            Assert.Equal(cooldown - 0.233f, dash.DashCooldown, 3);
            Assert.Equal("Left 1", tree.transform.Find("Left").GetComponent<TMPro.TextMeshProUGUI>().text);

            // A reset confirmed away from the throne leaves the perk acquired.
            RewiredInput.Press("UIResetSkillTree");
            EngineLoop.Step(2);
            RewiredInput.Press("UISubmit");
            EngineLoop.Step(2);
            Assert.True(KingPerks.Perks[KingPerks.PerkId.DashCD1].Acquired);

            // At the throne the same reset and confirm remove the perk, restore 2 saved points and
            // return the dash cooldown to its first value.
            Assert.True(WalkToThrone(s));
            RewiredInput.Press("UIResetSkillTree");
            EngineLoop.Step(2);
            RewiredInput.Press("UISubmit");
            EngineLoop.Step(2);
            Assert.False(KingPerks.Perks[KingPerks.PerkId.DashCD1].Acquired);
            Assert.Equal(2, ESAsync.Load("DarkMatter.CurrentAbilityPoints", 0));
            Assert.Equal(cooldown, dash.DashCooldown, 3);
            NoErrors();
        }

        // At a throne, the gems menu equips a found gem in a free slot (saved) and its perk changes the King; equipped
        // again, it comes off.
        [Fact]
        public void GemsMenuEquipsAGemThatChangesTheKing()
        {
            // The dodge perk is saved off and the dash is on; the King walks to the throne before
            // the menu is built.
            var s = KingScene.Build(new Dictionary<string, object> { ["HaveDash"] = true, ["Perks.DodgeInvulnerable"] = false }, throne: true);
            var dash = s.King.GetComponent<CharacterDash>();
            Assert.True(WalkToThrone(s));
            var menu = new GameObject("GemsMenu");
            menu.SetActive(false);
            menu.AddComponent<RectTransform>();
            // Adds a UI Image on a new child of the menu and returns its object.
            GameObject Image(string name) => KingScene.Add<UnityEngine.UI.Image>(KingScene.Ui(menu, name)).gameObject;
            var gem = KingScene.Ui(menu, "Gem");
            gem.AddComponent<Animator>();
            // The only gem is DodgeInvulnerable and the only slot has index 0.
            KingScene.Add<GemMenuItem>(gem, ("perk", KingPerks.PerkId.DodgeInvulnerable),
                ("gemAvailableImage", Image("GemAvailable").GetComponent<UnityEngine.UI.Image>()),
                ("gemBrokenImage", Image("GemBroken").GetComponent<UnityEngine.UI.Image>()));
            var slot = KingScene.Ui(menu, "Slot0");
            slot.AddComponent<Animator>();
            KingScene.Add<GemMenuSlot>(slot, ("slotIndex", 0), ("gemImage", Image("SlotImage").GetComponent<UnityEngine.UI.Image>()));
            var ui = KingScene.Add<GemsMenuUI>(menu, ("gems", new[] { gem.GetComponent<GemMenuItem>() }),
                ("gemSlots", new[] { slot.GetComponent<GemMenuSlot>() }), ("pointer", KingScene.Ui(menu, "Pointer").GetComponent<RectTransform>()),
                ("gemImage", Image("Image").GetComponent<UnityEngine.UI.Image>()),
                ("gemUnknownBlueImage", Image("Blue").GetComponent<UnityEngine.UI.Image>()),
                ("gemUnknownPurpleImage", Image("Purple").GetComponent<UnityEngine.UI.Image>()),
                ("gemUnknownRedImage", Image("Red").GetComponent<UnityEngine.UI.Image>()),
                ("gemNameText", Text(menu, "Name")), ("gemDescriptionText", Text(menu, "Description")),
                ("kingDarkMaterialsText", Text(menu, "Materials")), ("gemDarkMaterialCostText", Text(menu, "Cost")),
                ("gemBrokenText", Text(menu, "Broken")), ("gemEquippedText", Text(menu, "Equipped")), ("whiteCounter", Text(menu, "White")),
                ("purpleCounter", Text(menu, "Purple")), ("redCounter", Text(menu, "RedCount")), ("equipButton", KingScene.Ui(menu, "Equip")),
                ("unequipButton", KingScene.Ui(menu, "Unequip")), ("unknownIcon", KingScene.Ui(menu, "Unknown")),
                ("warningThrone", KingScene.Ui(menu, "Warning")));
            // The slot is pointed back at the menu UI once the UI exists, and only then is the
            // menu activated.
            KingScene.Set(slot.GetComponent<GemMenuSlot>(), "gemsMenuUI", ui);
            menu.SetActive(true);
            EngineLoop.Step(2);
            Assert.False(dash.DodgeAvailable);

            // The first submit equips the gem in slot 0: the perk is acquired, dodge becomes
            // available, slot 0 is saved with the perk and the red counter reads "1 / 1".
            RewiredInput.Press("UISubmit");
            EngineLoop.Step(2);
            Assert.True(KingPerks.Perks[KingPerks.PerkId.DodgeInvulnerable].Acquired && dash.DodgeAvailable);
            Assert.Equal(KingPerks.PerkId.DodgeInvulnerable, ESAsync.Load("Perks.UISlot0", KingPerks.PerkId.None));
            Assert.Equal("1 / 1", ui.transform.Find("RedCount").GetComponent<TMPro.TextMeshProUGUI>().text);

            // A second submit on the same gem takes it off: the perk and dodge are off and the
            // slot key is removed from the save.
            RewiredInput.Press("UISubmit");
            EngineLoop.Step(2);
            Assert.False(KingPerks.Perks[KingPerks.PerkId.DodgeInvulnerable].Acquired || dash.DodgeAvailable);
            Assert.False(ESAsync.KeyExists("Perks.UISlot0"));
            NoErrors();
        }

        // Dark matter from a slain enemy flies to the King: past the level's requirement he levels up (an ability point,
        // a higher requirement, full health), all saved; a skill point item adds an ability point.
        [Fact]
        public void DarkMatterLevelsTheKingUp()
        {
            // 1000 dark matter and four hearts at 60 health.
            var s = KingScene.Build(new Dictionary<string, object> { ["DarkMatter.CurrentDarkMatter"] = 1000, ["nHearts"] = 4,
                ["currentHealth"] = 60 });
            // Within 5 s the King reaches level 1, and within 5 s more every pebble has been
            // collected. 140 dark matter remains, and the new requirement is 1060 to the power 1 +
            // 2/25 = 1.08, cast to int.
            KingVariables._darkMatterSpawner.SpawnDarkMatter(200, 1);
            Assert.True(EngineLoop.RunUntil(() => s.Game.currentPlayerLevel == 1, 5f));
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<DarkMatterPebbleItem>().Length == 0, 5f));
            Assert.Equal(140, s.Game.currentDarkMatter);
            Assert.Equal(1, s.Game.currentAbilityPoints);
            Assert.Equal((int)Mathf.Pow(1060, 1 + 2 / 25f), s.Game.requiredDarkMatter);
            // Levelling up restores full health, 60 back to 120.
            Assert.Equal(120, s.Health.CurrentHealth);
            Assert.Equal(1, ESAsync.Load("DarkMatter.CurrentPlayerLevel", 0));
            Assert.Equal(1, ESAsync.Load("DarkMatter.CurrentAbilityPoints", 0));
            Assert.Equal(140, ESAsync.Load("DarkMatter.CurrentDarkMatter", 0));

            // A skill point item beside the King is taken within a second and adds one ability
            // point, which is saved.
            Item<SkillPointItem>("SkillPoint", new Vector3(0.5f, 1f, 0f));
            EngineLoop.Run(1f);
            Assert.Equal(2, s.Game.currentAbilityPoints);
            Assert.Equal(2, ESAsync.Load("DarkMatter.CurrentAbilityPoints", 0));
            NoErrors();
        }

        // A new game: an empty slot gets the starting skills (saved), and the King has only those: four hearts, one jump,
        // no dash, no wall jump, no healing.
        [Fact]
        public void NewGameGivesTheKingHisStartingSkills()
        {
            // Built with no save entries. The defaults of true make each of these checks fail if
            // its key is missing, so the false values must come from the save.
            var s = KingScene.Build();
            Assert.Equal(4, ESAsync.Load("nHearts", 0));
            Assert.Equal(120, ESAsync.Load("currentHealth", 0));
            Assert.False(ESAsync.Load("HaveDash", true) || ESAsync.Load("HaveWallJump", true) || ESAsync.Load("HaveLifeSteal", true));
            Assert.Equal(1, ESAsync.Load("PotionMaxLoads", 0));
            // The live King matches the save: 120 maximum health and one jump. Dash, wall jump,
            // clinging and healing are not permitted, and none of the hard attack, scythe or dark
            // shield is allowed.
            Assert.Equal(120, s.Health.MaximumHealth);
            Assert.Equal(1, s.King.GetComponent<CharacterJump>().NumberOfJumps);
            Assert.False(s.King.GetComponent<CharacterDash>().AbilityPermitted);
            Assert.False(s.King.GetComponent<CharacterWalljump>().AbilityPermitted || s.King.GetComponent<CharacterWallClinging>().AbilityPermitted);
            Assert.False(s.Healing.AbilityPermitted);
            Assert.False(s.Skills.hardAttack || s.Skills.scytheAttackAllowed || s.Skills.darkShieldAllowed);
            NoErrors();
        }
    }
}
