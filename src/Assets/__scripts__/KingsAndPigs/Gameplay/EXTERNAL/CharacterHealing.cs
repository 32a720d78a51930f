/*
 * Manages a blood resource that fills one bar up to a cap and turns full bars into stored healing
 * loads, plus a hold-to-cast heal that spends a full bar or a load to restore health. HandleInput
 * stores the button state each frame, and ProcessAbility starts CastHealing. CastHealing rechecks
 * CheckConditions on every frame of a cast, chains further casts while they keep passing, and
 * drops into a cooldown if a check fails mid-cast. The bar and the loads are shared by Heal,
 * MonoHeal, ConsumeHealingResource, the vampire gem coroutine and the Warlock Soul coroutine, and
 * most changes end in SavePersistentData. While loads are broken, Update holds the loads at zero
 * and a coroutine drains blood at intervals.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using ES3Types;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

public class CharacterHealing : CharacterAbility
{
    [Space(15)]
    [SerializeField]                  private float maxHealingResource;
    public                   float MaxHealingResource
    {
        get { return maxHealingResource; }
        set { maxHealingResource = Mathf.Max(value, 0); }
    }
    [SerializeField] private int maxHealingLoads;
    public                   int MaxHealingLoads
    {
        get { return maxHealingLoads; }
        set { maxHealingLoads = Mathf.Max(value, 0); }
    }

    [SerializeField]                  private int healingAmount;
    public                   int HealingAmount
    {
        get { return healingAmount; }
        set { healingAmount = Mathf.Max(value, 0); }
    }

    private float _currentHealingResource;
    /// <summary>
    /// Adding blood through this setter converts whole bars into loads, unlike the direct field
    /// writes in Heal and MonoHeal.
    /// </summary>
    public float CurrentHealingResource
    {
        get { return _currentHealingResource; }
        set
        {
            _currentHealingResource = value;
            // Conversion only happens when loads are not broken, the loads are below their cap and
            // the bar has reached its cap. Otherwise the bar is just capped, so once the loads are
            // full any extra blood is discarded.
            if (!_brokenLoads && _currentHealingLoads < maxHealingLoads && _currentHealingResource >= maxHealingResource)
            {
                LockPickingShards();
                // Example with a bar cap of 100, loads 1 of 3, and the bar set to 250: amount =
                // min(2, 2) = 2, loads become 3, and the bar becomes 50. With loads 2 of 3
                // instead: amount = 1, and the bar keeps 150, which is capped to 100.
                int amount = Mathf.Min((int)(_currentHealingResource / maxHealingResource),
                    MaxHealingLoads - CurrentHealingLoads);
                CurrentHealingLoads += amount;
                if (CurrentHealingLoads > 0 && _health.CurrentHealth < _health.MaximumHealth)
                    TryPlayWarlockSoulHeal();
                _currentHealingResource -= amount * maxHealingResource;
                _currentHealingResource = Mathf.Min(_currentHealingResource, MaxHealingResource);
            }
            else
                _currentHealingResource = Mathf.Min(_currentHealingResource, maxHealingResource);

            // Every assignment saves, including the one-point additions from the vampire
            // coroutine.
            SavePersistentData();
        }
    }

    private int _currentHealingLoads;

    public int CurrentHealingLoads
    {
        get { return _currentHealingLoads; }
        // Kept within 0..maxHealingLoads; lowering the cap later does not re-clamp the stored
        // value.
        set { _currentHealingLoads = Mathf.Clamp(value, 0, maxHealingLoads); }
    }

    [SerializeField] private float pickShardsCooldown;

    /// <summary>
    /// Cleared for pickShardsCooldown seconds each time blood converts into loads; this class only
    /// writes it.
    /// </summary>
    public bool CanPickShards { get; set; }


    // set animation parameters static hash ints for better performance
    private static readonly int HealingCasting = Animator.StringToHash("HealingCasting");
    private static readonly int Healing = Animator.StringToHash("Healing");
    [SerializeField] private float castTime;
    [SerializeField] private float healingTime;
    [SerializeField] [Min(0)] private float coolDown;
    /// <summary>
    /// Percent chance compared against Random.Range(1, 101), which yields 1..100, so a value of 25
    /// makes rolls 1 to 25 free.
    /// </summary>
    [SerializeField] [Range(0, 100)] private float freeHealingChance;

    [Header("Blood Falling Config")]
    [SerializeField] private float fallTimeInterval;
    [SerializeField] private float bloodFallAmount;


    [SerializeField] private bool HealShake = true;

    // Animator parameters
    [Header("References")]
    [SerializeField]
    private Animator _animatorHealingParticles;

    [SerializeField] private ParticleSystem blood1Particles;
    [SerializeField] private ParticleSystem blood2Particles;

    private static readonly int AnimatorParticlesStatus = Animator.StringToHash("status");

    // Feedbacks
    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks startHealingFeedbacks;
    [SerializeField] private MMFeedbacks HealFeedbacks;
    [SerializeField] private MMFeedbacks InterruptionFeedbacks;
    [SerializeField] private MMFeedbacks HealKnockBackFeedbacks;
    [SerializeField] private MMFeedbacks freeHealingFeedbacks;
    [SerializeField] private MMFeedbacks theDoctorFeedbacks;

    // Broken Loads Properties
    private HealingAbilityHUD _healingAbilityHUD;
    public bool CancelUse { get; set; }

    private bool _brokenLoads;

    /// <summary>
    /// Setting true zeroes the loads at once; setting false does not give them back.
    /// </summary>
    public bool BrokenLoads
    {
        get { return _brokenLoads; }
        set
        {
            _brokenLoads = value;
            if (_brokenLoads)
                _currentHealingLoads = 0;
            SavePersistentData();
        }
    }

    /// <summary>
    /// While broken, the loads are ignored and only a full bar counts as full.
    /// </summary>
    public bool IsFull =>
        (_brokenLoads || _currentHealingLoads >= maxHealingLoads) && _currentHealingResource >= maxHealingResource;

    private bool _buttonCast;
    private bool _vampiring;
    private bool _casting;
    private bool _healing;
    private bool _hit;
    private bool _inCooldown;
    private bool _bloodFallingRunning;

    /// <summary>
    /// When set, LoadPersistentData copies the three values below into the live state during
    /// initialization.
    /// </summary>
    public bool loadCustomBlood;
    public float _currentHealingResourceDEMO;
    public int maxHealingLoadsDEMO;
    public int _currentHealingLoadsDEMO;
    private bool _preFightBossRush;


    // Warlock Soul
    [SerializeField] [BoxGroup("Gems Abilities")]
    private float warlockReloadTime = 10f;

    /// <summary>
    /// Requires a running Warlock coroutine and at least one load; a full bar alone does not
    /// qualify.
    /// </summary>
    private bool AvailableWarlockHeal =>
        _warlockCoroutine != null && _currentHealingLoads > 0 && AbilityPermitted &&
        _health.CurrentHealth < _health.MaximumHealth && KingPerks.Perks[KingPerks.PerkId.WarlockSoul].Acquired;

    private Coroutine _warlockCoroutine;
    /// <summary>
    /// While true, TryPlayWarlockSoulHeal returns early, so hits and load gains trigger no extra
    /// heal until a tick finds no heal available or ResetWarlockVars clears it.
    /// </summary>
    private bool _canHealWarlockLastTick;


    /// <summary>
    /// The first TryPlayWarlockSoulHeal call finds no coroutine, so it only starts the Warlock loop
    /// when the perk is owned; it runs before LoadPersistentData applies any demo values.
    /// </summary>
    protected override void Initialization()
    {
        base.Initialization();
        _healingAbilityHUD = FindObjectOfType<HealingAbilityHUD>();
        CanPickShards = true;
        _health.OnHit += OnHit;
        // Cached once here; CheckConditions refuses every cast in this scene.
        _preFightBossRush = SceneManager.GetActiveScene().name == "BossRushPreFightRoom";
        TryPlayWarlockSoulHeal();
        LoadPersistentData();
    }

    private void Update()
    {
        // Re-zeroed every frame so loads written elsewhere cannot survive while broken.
        if (_brokenLoads) _currentHealingLoads = 0;

        // The _vampiring flag keeps this to one coroutine. The coroutine clears the flag when no
        // gem remains equipped, so re-equipping a gem restarts it.
        if (!_vampiring
            && (KingVariables._theVampireGemEquiped || KingVariables._theLordVampireGemEquiped)
            && SceneManager.GetActiveScene().name != "BossRushPreFightRoom")
            StartCoroutine(TheVampireCoroutine());

        // One drain step per fallTimeInterval, because the coroutine clears its flag on exit and
        // Update starts the next step.
        if (_brokenLoads && !_bloodFallingRunning)
            StartCoroutine(BloodFallingCoroutine());
    }

    private IEnumerator TheVampireCoroutine()
    {
        _vampiring = true;
        // Rate is 6 blood per second with both gems, 4 with the lord gem and 2 with the other gem.
        while (KingVariables._theVampireGemEquiped || KingVariables._theLordVampireGemEquiped)
        {
            if (KingVariables._theVampireGemEquiped && KingVariables._theLordVampireGemEquiped)
                KingVariables._totalBloodPerSecond = 6;
            else if (KingVariables._theVampireGemEquiped)
                KingVariables._totalBloodPerSecond = 2;
            else if (KingVariables._theLordVampireGemEquiped)
                KingVariables._totalBloodPerSecond = 4;

            // Goes through the property, so each point can convert into a load and is saved.
            CurrentHealingResource += 1;
            yield return new WaitForSeconds(1 / KingVariables._totalBloodPerSecond);
        }

        _vampiring = false;
    }

    /// <summary>
    /// Marking _hit fails CheckConditions on the next cast frame, which aborts into the cooldown
    /// path that clears it.
    /// </summary>
    private void OnHit()
    {
        if (_casting)
            _hit = true;
        // Retries the Warlock heal one second after the hit.
        DOVirtual.DelayedCall(1, TryPlayWarlockSoulHeal);
    }

    protected override void HandleInput()
    {
        // Held state is polled each frame, so releasing the button interrupts the cast through
        // CheckConditions.
        _buttonCast = player.GetButton(45);
    }

    public override void ProcessAbility()
    {
        // Prevents stacking cast coroutines while one is casting or in its healing wait.
        if (_casting || _healing || !CheckConditions()) return;
        StartCoroutine(CastHealing());
    }

    public override void UpdateAnimator()
    {
        _character._animator.SetBool(HealingCasting, _casting);
        _character._animator.SetBool(Healing, _healing);
    }

    private IEnumerator CastHealing()
    {
        KingVariables._skillController.StopScythe();
        KingVariables._skillController.StopScytheBools();
        KingVariables._skillController.StopBasicAttackBools();
        startHealingFeedbacks?.PlayFeedbacks();
        // Particle speed scales with the heal speed perk level: 1.7, then 1.9125 at level 1, then
        // 2.125 at level 2; other levels keep the previous speed.
        if (KingVariables._healSpeedPerks == 0)
        {
            var blood1particley = blood1Particles.main;
            blood1particley.simulationSpeed = 1.7f;

            var blood2particley = blood2Particles.main;
            blood2particley.simulationSpeed = 1.7f;
        }
        else if (KingVariables._healSpeedPerks == 1)
        {
            var blood1particley = blood1Particles.main;
            blood1particley.simulationSpeed = 1.7f * 1.125f;

            var blood2particley = blood2Particles.main;
            blood2particley.simulationSpeed = 1.7f * 1.125f;
        }
        else if (KingVariables._healSpeedPerks == 2)
        {
            var blood1particley = blood1Particles.main;
            blood1particley.simulationSpeed = 1.7f * 1.25f;

            var blood2particley = blood2Particles.main;
            blood2particley.simulationSpeed = 1.7f * 1.25f;
        }
        _animatorHealingParticles.SetInteger(AnimatorParticlesStatus, 1);
        do
        {
            _casting = true;
            // Progress runs from 0 to 1, with conditions checked after each yielded frame.
            for (float i = 0; i <= 1;)
            {
                yield return null;
                // An interrupted cast stops feedbacks, clears _hit and starts the cooldown;
                // nothing is spent.
                if (!CheckConditions())
                {
                    startHealingFeedbacks?.StopFeedbacks();
                    _health.CantHealFlick();
                    _casting = false;
                    _hit = false;
                    StartCoroutine(HealingCooldown());
                    yield break;
                }

                // Each perk level shortens the cast by 0.125 s; with castTime 1 and level 2 the
                // cast lasts 0.75 s. castTime must exceed 0.125 per level, or the divisor becomes
                // zero or negative.
                i += Time.deltaTime / (castTime - KingVariables._healSpeedPerks * 0.125f);
            }

            _casting = false;
            _healing = true;
            Heal();
            // After the heal wait, the loop runs another full cast if the conditions still hold,
            // so holding the button chains heals.
            yield return new WaitForSeconds(healingTime);
            _healing = false;
        } while (CheckConditions());

        // Reached when the chain ends normally (button released, health full or no resources
        // left); no cooldown is started.
        _health.CantHealFlick();
    }

    private bool CheckConditions()
    {
        if (!AbilityPermitted) return false;
        if (KingVariables._skillController.SkillInProgress) return false;
        if (KingVariables._bowController.IsAiming) return false;
        if (CancelUse) return false;
        if (_inCooldown) return false;
        if (_hit) return false;
        if (!_buttonCast) return false;
        // A cast needs either a stored load or a full bar.
        if (_currentHealingLoads <= 0 && _currentHealingResource < maxHealingResource) return false;
        if (!_controller.State.IsGrounded) return false;
        if (_preFightBossRush) return false;
        if (_character.ConditionState.CurrentState != CharacterStates.CharacterConditions.Normal) return false;
        // Only the Idle, Dangling and InverseDangling movement states allow casting.
        if (_character.MovementState.CurrentState != CharacterStates.MovementStates.Idle
            && _character.MovementState.CurrentState != CharacterStates.MovementStates.Dangling
            && _character.MovementState.CurrentState != CharacterStates.MovementStates.InverseDangling) return false;
        return _health.CurrentHealth < _health.MaximumHealth;
    }

    private void Heal()
    {
        // With HealKnockBack owned, HealKnockBackFeedbacks plays below instead of these.
        if (!KingPerks.Perks[KingPerks.PerkId.HealKnockBack].Acquired)
            HealFeedbacks?.PlayFeedbacks();
        if (HealShake)
        {
            ProCamera2DShake.Instance.Shake("HealShake");
            if (GameManager.Instance.haveVibration)
            {
                Player _controllerInput = ReInput.players.GetPlayer(0);
                _controllerInput.SetVibration(0, 0.2f, 0.2f);
                _controllerInput.SetVibration(1, 0.2f, 0.2f);
            }
        }

        _animatorHealingParticles.SetInteger(AnimatorParticlesStatus, 0);
        if (!KingPerks.Perks[KingPerks.PerkId.TheDoctor].Acquired)
        {
            _health.CurrentHealth = Mathf.Min(_health.CurrentHealth + healingAmount, _health.MaximumHealth);
            
            // Payment is skipped only when AutoReloadWhenHeal is owned and the roll lands within
            // freeHealingChance.
            if (!KingPerks.Perks[KingPerks.PerkId.AutoReloadWhenHeal].Acquired ||
                Random.Range(1, 101) > freeHealingChance)
            {
                // A full bar is spent before a load; these are direct field writes, so no
                // conversion runs.
                if (_currentHealingResource >= maxHealingResource)
                    _currentHealingResource -= maxHealingResource;
                else
                    _currentHealingLoads--;
            }
            else
                freeHealingFeedbacks?.PlayFeedbacks();
        }
        else
        {
            // TheDoctor heals one or two portions, based on the missing health divided by
            // healingAmount using integer division. Example with max 10, current 3 and amount 3:
            // 7/3 = 2, so health goes to 9. With 2 missing: 2/3 = 0, raised to 1, and health is
            // capped at max. The cost is always one unit.
            int healNumber = Mathf.Max(1, Mathf.Min(2, (_health.MaximumHealth - _health.CurrentHealth) / healingAmount));
            _health.CurrentHealth = Mathf.Min(_health.CurrentHealth + healingAmount * healNumber,
                _health.MaximumHealth);
            if (_currentHealingResource >= maxHealingResource)
                _currentHealingResource -= maxHealingResource;
            else
                _currentHealingLoads--;
            // The free refund goes through the property, so the added bar may immediately convert
            // into a load.
            if (KingPerks.Perks[KingPerks.PerkId.AutoReloadWhenHeal].Acquired && Random.Range(1, 101) <= freeHealingChance)
            {
                CurrentHealingResource += maxHealingResource;
                freeHealingFeedbacks?.PlayFeedbacks();
            }

            theDoctorFeedbacks?.PlayFeedbacks();
        }


        if (KingPerks.Perks[KingPerks.PerkId.HealKnockBack].Acquired)
            HealKnockBackFeedbacks?.PlayFeedbacks();

        // Counts each completed heal in the game progress.
        ProgressController.Progress.AddHealCounter();

        SavePersistentData();
    }
    /// <summary>
    /// Warlock heal: always plays HealFeedbacks, restores exactly healingAmount and ignores the
    /// other perks. Callers check AvailableWarlockHeal first, so a load exists when the bar is
    /// short.
    /// </summary>
    private void MonoHeal()
    {
        HealFeedbacks?.PlayFeedbacks();
        if (HealShake)
        {
            ProCamera2DShake.Instance.Shake("HealShake");
            if (GameManager.Instance.haveVibration)
            {
                Player _controllerInput = ReInput.players.GetPlayer(0);
                _controllerInput.SetVibration(0, 0.2f, 0.2f);
                _controllerInput.SetVibration(1, 0.2f, 0.2f);
            }
        }
    
        _animatorHealingParticles.SetInteger(AnimatorParticlesStatus, 0);
        _health.CurrentHealth = Mathf.Min(_health.CurrentHealth + healingAmount, _health.MaximumHealth);
        if (_currentHealingResource >= maxHealingResource)
            _currentHealingResource -= maxHealingResource;
        else
        {
            // A negative bar is reset to zero before a load is taken.
            if (_currentHealingResource < 0)
                _currentHealingResource = 0;
            _currentHealingLoads--;
        }
        ProgressController.Progress.AddHealCounter();

        SavePersistentData();
    }

    private void LockPickingShards()
    {
        StartCoroutine(PickShardsCooldown());
    }

    /// <summary>
    /// Each conversion starts its own instance, and each instance sets the flag back to true when
    /// its own wait ends.
    /// </summary>
    private IEnumerator PickShardsCooldown()
    {
        CanPickShards = false;
        yield return new WaitForSeconds(pickShardsCooldown);
        CanPickShards = true;
    }

    /// <summary>
    /// _inCooldown blocks CheckConditions, and particle status 2 is shown for coolDown seconds.
    /// </summary>
    private IEnumerator HealingCooldown()
    {
        _inCooldown = true;
        InterruptionFeedbacks?.PlayFeedbacks();
        _animatorHealingParticles.SetInteger(AnimatorParticlesStatus, 2);
        yield return new WaitForSeconds(coolDown);
        _animatorHealingParticles.SetInteger(AnimatorParticlesStatus, 0);
        _inCooldown = false;
    }

    /// <summary>
    /// Nothing is read from storage here; only the demo override is applied.
    /// </summary>
    private void LoadPersistentData()
    {
        if (loadCustomBlood)
        {
            _currentHealingResource = _currentHealingResourceDEMO;
            maxHealingLoads = maxHealingLoadsDEMO;
            _currentHealingLoads = _currentHealingLoadsDEMO;
        }
    }

    /// <summary>
    /// Passes the bar, the load cap and the current loads to ESAsync.Save under three fixed keys.
    /// </summary>
    public void SavePersistentData()
    {
        ESAsync.Save("CharacterHealing.Resource", _currentHealingResource);
        ESAsync.Save("CharacterHealing.MaxLoads", maxHealingLoads);
        ESAsync.Save("CharacterHealing.CurrentLoads", _currentHealingLoads);
    }

    /// <summary>
    /// Counts each load as a full bar; with a bar of 30, 2 loads and a cap of 100, the total is
    /// 230.
    /// </summary>
    public bool HaveEnough(float amount, bool ignorePerk = false)
    {
        return amount <= _currentHealingResource + _currentHealingLoads * maxHealingResource;
    }

    /// <summary>
    /// Pools the bar and the loads, subtracts the amount, then splits the rest back into loads and
    /// a bar. A zero or negative amount returns true without changing or saving anything.
    /// </summary>
    public bool ConsumeHealingResource(float amount)
    {
        if (amount <= 0) return true;

        float amountAvaliable = _currentHealingResource + _currentHealingLoads * maxHealingResource;

        // Fails without any change when the pool is short.
        if (amount > amountAvaliable) return false;

        amountAvaliable -= amount;
        // Example with bar 30, 2 loads, cap 100 and amount 50: 180 remains, giving 1 load and a
        // bar of 80.
        _currentHealingLoads = (int)(amountAvaliable / maxHealingResource);
        _currentHealingResource = amountAvaliable - _currentHealingLoads * maxHealingResource;

        // An exactly empty bar borrows a load; with amount 130, 100 remains, giving 1 load and bar
        // 0, which becomes 0 loads and a full bar.
        if (_currentHealingResource <= 0 && _currentHealingLoads > 0)
        {
            _currentHealingLoads--;
            _currentHealingResource = maxHealingResource;
        }

        SavePersistentData();
        return true;
    }

    /// <summary>
    /// Waits first, then drains only if loads are still broken and the pool covers the amount; the
    /// HUD is told through FallBlood.
    /// </summary>
    private IEnumerator BloodFallingCoroutine()
    {
        _bloodFallingRunning = true;
        yield return new WaitForSeconds(fallTimeInterval);
        if (BrokenLoads && HaveEnough(bloodFallAmount, true))
        {
            ConsumeHealingResource(bloodFallAmount);
            SavePersistentData();
            _healingAbilityHUD.FallBlood();
        }

        _bloodFallingRunning = false;
    }


    /// <summary>
    /// Test function
    /// </summary>
    [Button]
    public void FullBlood()
    {
        // Sets fields directly, so nothing is clamped, converted or saved, and the bar becomes 100
        // regardless of maxHealingResource.
        _brokenLoads = false;
        _currentHealingResource = 100;
        maxHealingLoads = 3;
        _currentHealingLoads = 3;
    }

    /// <summary>
    /// Returns early without the perk or after a heal on the last tick. Otherwise it heals
    /// immediately if possible, or starts the loop when none is running.
    /// </summary>
    public void TryPlayWarlockSoulHeal()
    {
        if (!KingPerks.Perks[KingPerks.PerkId.WarlockSoul].Acquired || _canHealWarlockLastTick)
            return;

        // After an immediate heal, the loop is restarted so the next tick waits a full
        // warlockReloadTime.
        if (AvailableWarlockHeal)
        {
            StopCoroutine(_warlockCoroutine);
            ResetWarlockVars();
            MonoHeal();
            _canHealWarlockLastTick = true;
        }
        else if (_warlockCoroutine != null)
            return;

        // Reached after an immediate heal or when no loop exists; a running loop with no heal
        // available was left untouched above.
        _warlockCoroutine = StartCoroutine(WarlockSoulCoroutine());
    }

    public void TryStopWarlockSoulHeal()
    {
        if (_warlockCoroutine == null)
            return;
        StopCoroutine(_warlockCoroutine);
        ResetWarlockVars();
    }

    /// <summary>
    /// Every warlockReloadTime seconds, heals when available; the loop ends and clears its state
    /// once the perk is no longer acquired.
    /// </summary>
    private IEnumerator WarlockSoulCoroutine()
    {
        while (KingPerks.Perks[KingPerks.PerkId.WarlockSoul].Acquired)
        {
            yield return new WaitForSeconds(warlockReloadTime);
            // Records whether this tick healed, which gates TryPlayWarlockSoulHeal until a later
            // tick finds nothing to heal.
            _canHealWarlockLastTick = AvailableWarlockHeal;
            if (AvailableWarlockHeal)
                MonoHeal();
        }

        ResetWarlockVars();
    }

    /// <summary>
    /// Clearing the handle also makes AvailableWarlockHeal false until a new loop starts.
    /// </summary>
    private void ResetWarlockVars()
    {
        _warlockCoroutine = null;
        _canHealWarlockLastTick = false;
    }
}
