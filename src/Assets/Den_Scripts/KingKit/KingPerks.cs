/*
 * Defines a fixed table of character perks keyed by id and the static routines that buy, refund,
 * reset and apply them. Each perk holds a cost, a type and a pair of apply and revert delegates,
 * which change shared static fields in KingVariables or fields of a MonoBehaviour passed in. Awake
 * loads each perk's acquired flag from the save store. Acquire and refund then write the flag and
 * ability points back and push the change to every PerkApply in the scene. Effects are additive,
 * so apply and revert must come in matched pairs, and the acquired flag must be set before the
 * apply or revert step runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using Scripts.Controller;
using UnityEngine;

/// <summary>
/// A MonoBehaviour whose instance part only loads saved perk state in Awake; everything else is
/// static, so the perk table and its Acquired flags are shared by all instances and scenes.
/// </summary>
[Serializable]
public class KingPerks : MonoBehaviour
{
    /// <summary>
    /// One catalogue entry: immutable cost, type and effect delegates, plus a mutable acquired flag
    /// that lives only in memory and is mirrored to the save store by the static methods.
    /// </summary>
    [Serializable]
    public class Perk
    {
        /// <summary>
        /// Standard perks are the only ones the reset routines revert and refund, and ItemSlot is
        /// the type AcquireItemSlot searches for.
        /// </summary>
        private PerkType _perkType;

        private int _cost;

        private string _name;

        private string _description;

        /// <summary>
        /// Called once for each non-null target behaviour of each matching PerkApply, so an
        /// additive effect is added once per target, not once per purchase.
        /// </summary>
        private Action<MonoBehaviour> _applyAction;

        /// <summary>
        /// Must undo exactly what the apply delegate did to the same target; for additive perks
        /// this is the opposite increment, for flag perks it writes a fixed value.
        /// </summary>
        private Action<MonoBehaviour> _revertAction;

        /// <summary>
        /// Set from the save store in Awake and changed by acquire, refund and reset; ApplyPerk and
        /// RevertPerk read it as a gate, so it must already hold the new value when they run.
        /// </summary>
        private bool _acquired;

        public Action<MonoBehaviour> ApplyAction => _applyAction;

        public Action<MonoBehaviour> RevertAction => _revertAction;

        public PerkType PerkType => _perkType;

        public int Cost => _cost;

        /// <summary>
        /// Stays null for entries built with the five-argument constructor, since only the
        /// six-argument one assigns _name; the standard perks in the table all use the shorter
        /// form.
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Description
        {
            get => _description;
            set => _description = value;
        }

        public bool Acquired
        {
            get => _acquired;
            set => _acquired = value;
        }

        /// <summary>
        /// Used by the standard and slot entries; leaves the name unset and the acquired flag false
        /// until Awake or a purchase changes it.
        /// </summary>
        public Perk(PerkType perkType, int cost, string description,
            Action<MonoBehaviour> applyAction, Action<MonoBehaviour> revertAction)
        {
            _perkType = perkType;
            _cost = cost;
            _description = description;
            _applyAction = applyAction;
            _revertAction = revertAction;
        }

        /// <summary>
        /// Used by the item entries, which pass name and description as named arguments ahead of
        /// the two positional delegates, a form C# accepts because each named argument is in its
        /// own position.
        /// </summary>
        public Perk(PerkType perkType, int cost, string name, string description,
            Action<MonoBehaviour> applyAction, Action<MonoBehaviour> revertAction)
        {
            _perkType = perkType;
            _cost = cost;
            _name = name;
            _description = description;
            _applyAction = applyAction;
            _revertAction = revertAction;
        }
    }

    /// <summary>
    /// Save keys are built from the enum name through string concatenation, so renaming a member
    /// orphans its saved flag, while reordering only shifts the unused numeric values.
    /// </summary>
    public enum PerkId
    {
        None,
        CritDamage1,
        CritRate1,
        DashCD1,
        CritRate2,
        CritDamage2,
        CritRate3,
        MeleeDamage1,
        DashCD2,
        CritRate4,
        MeleeDamage2,
        MeleeDamage3,
        CritDamage3,
        MagnetMoney,
        CritRate5,
        MoneyOnDeath1,
        CritRate6,
        MoneyOnDeath2,
        CritRate7,
        ArrowAerialRecover,
        RangedDamage1,
        RangedDamage2,
        RangedDamage3,
        ExplosionOnCrit,
        RangedDamage4,
        BulletTimeDuration1,
        ArrowCD1,
        CelestialArrow,
        RangedDamage5,
        BulletTimeDuration2,
        ArrowCD2,
        PowerArrow,
        AutoReloadArrow,
        BigCritDamage1,
        GhostArrow,
        DashCD3,
        ImmuneDuration1,
        HealSpeed1,
        BloodCost1,
        BloodOnDeath,
        BloodCost2,
        HealKnockBack,
        BloodOnReceiveHit,
        MagnetBlood,
        ImmuneDuration2,
        BloodCost3,
        AutoReloadWhenHeal,
        BloodCost4,
        HealSpeed2,
        GuardianAngel,
        TheDoctor,
        SlashAerialRecover,
        MeleeAttackSpeed1,
        DamageAfterDash,
        KnockBackIncrease,
        CritSlash,
        MoreDamageWhenLowHP,
        CritDamage4,
        MeleeDamage4,
        BruteForce,
        CritDamage5,
        MoreDamageWhenFullHP,
        MeleeDamage5,
        MeleeAttackSpeed2,
        KnockBackImmune,
        BigCritDamage2,
        DarkPower,
        ItemSlot1,
        ItemSlot2,
        ItemSlot3,
        ItemSlot4,
        ItemSlot5,
        ItemSlot6,
        CrosshairBob,
        ClawStatic,
        MeeleDamageGem1,
        BloodCostGem1,
        CritRateGem1,
        CritDamageGem1,
        RangedDamageGem1,
        CooldownDarkShield,
        SnipedArrow,
        PierceArrow,
        MultiShot,
        InverseTPArrow,
        CritSoul,
        MegaMagnet,
        WarlockSoul,
        TheVampire,
        ParryShield,
        SwordRange1,
        SwordRange2,
        ScytheMoreBlood,
        ScytheInstant,
        AxeRechargeTime,
        AxeDamage,
        SpearSpikeDamage,
        SpearWave,
        ShurikenExtraHit1,
        ShurikenExtraHit2,
        KatanaHardAttack,
        KatanaNoStun,
        Cronofragment,
        TheImperator,
        Archer,
        BigBloodCost,
        DashReloadArrow,
        TheLordVampire,
        Start,
        PotionsChance,
        PersistentSoul,
        AdderJump,
        BigDamageSmallResistance,
        BigDamageWhenFullBlood,
        AutoParried,
        DodgeInvulnerable
    }

    /// <summary>
    /// Groups perks into upgrade-tree perks and tiers of equippable items.
    /// </summary>
    public enum PerkType
    {
        Standard,
        ItemSlot,
        ItemWhite,
        ItemPurple,
        ItemRed
    }
    
    /// <summary>
    /// Built once by a collection initializer that calls Add for each entry, so a repeated id would
    /// throw during type initialisation and leave the whole class unusable.
    /// </summary>
    public static readonly Dictionary<PerkId, Perk> Perks = new Dictionary<PerkId, Perk>
    {
        {
            PerkId.None,
            new Perk(
                PerkType.Standard,
                int.MaxValue,
                "No disponible en la demo",
                behaviour => { },
                behaviour => { })
        },
        {
            PerkId.Start,
            new Perk(
                PerkType.Standard,
                0,
                "Perk inicial",
                behaviour => { },
                behaviour => { })
        },
        {
            PerkId.CritDamage1,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño critico un 20%",
                (behaviour) =>
                {
                    // Global stat perks ignore the behaviour argument, so each target behaviour on
                    // each matching PerkApply adds again: CritDamage1 on a PerkApply with three
                    // targets raises _critDamage by 60, not 20.
                    KingVariables._critDamage += 20;
                },
                (behaviour) =>
                {
                    KingVariables._critDamage -= 20;
                })
        },
        {
            PerkId.CritRate1,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la probabilidad de critico un 10%",
                (behaviour) =>
                {
                    // The seven standard crit rate perks add 10, 5, 10, 5, 5, 5 and 5, so owning
                    // all of them and applying each once adds 45 to _critRate.
                    KingVariables._critRate += 10;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 10;
                })
        },
        {
            PerkId.DashCD1,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce el tiempo de reutilizatición del dash 0.233f",
                (behaviour) =>
                {
                    // Type patterns let one PerkApply list mixed components; only a CharacterDash
                    // is changed here and any other behaviour is skipped silently. Three DashCD
                    // perks together subtract 0.699, so a cooldown of 1 becomes 0.301.
                    if (behaviour is CharacterDash characterDash)
                        characterDash.DashCooldown -= 0.233f;
                },
                (behaviour) =>
                {
                    // Adds back the same 0.233 that apply removed, so the cooldown only returns to
                    // its base value if each apply was matched by exactly one revert on the same
                    // component.
                    if (behaviour is CharacterDash characterDash)
                        characterDash.DashCooldown += 0.233f;
                })
        },
        {
            PerkId.CritRate2,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la probabilidad de critico un 5%",
                (behaviour) =>
                {
                    KingVariables._critRate += 5;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 5;
                })
        },
        {
            PerkId.CritDamage2,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño critico un 10%",
                (behaviour) =>
                {
                    KingVariables._critDamage += 10;
                },
                (behaviour) =>
                {
                    KingVariables._critDamage -= 10;
                })
        },
        {
            PerkId.CritRate3,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la probabilidad de critico un 10%",
                (behaviour) =>
                {
                    KingVariables._critRate += 10;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 10;
                })
        },
        {
            PerkId.MeleeDamage1,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de armas cuerpo a cuerpo un 20%",
                (behaviour) =>
                {
                    // Melee and ranged damage perks both raise the same
                    // DamageCausedIncreasePercent field, so which weapons they affect depends only
                    // on which DamageOnTouch components their PerkApply lists.
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 20;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 20;
                })
        },
        {
            PerkId.DashCD2,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce el tiempo de reutilizatición del dash 0.233f",
                (behaviour) =>
                {
                    if (behaviour is CharacterDash characterDash)
                        characterDash.DashCooldown -= 0.233f;
                },
                (behaviour) =>
                {
                    if (behaviour is CharacterDash characterDash)
                        characterDash.DashCooldown += 0.233f;
                })
        },
        {
            PerkId.CritRate4,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la probabilidad de critico un 5%",
                (behaviour) =>
                {
                    KingVariables._critRate += 5;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 5;
                })
        },
        {
            PerkId.MeleeDamage2,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de armas cuerpo a cuerpo un 10%",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.MeleeDamage3,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de armas cuerpo a cuerpo un 20%",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 20;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 20;
                })
        },
        {
            PerkId.CritDamage3,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño critico un 20%",
                (behaviour) =>
                {
                    KingVariables._critDamage += 20;
                },
                (behaviour) =>
                {
                    KingVariables._critDamage -= 20;
                })
        },
        {
            PerkId.MagnetMoney,
            new Perk(
                PerkType.Standard,
                2,
                "Atraes automaticamente las monedas cercanas",
                (behaviour) =>
                {
                    // Writes a fixed flag rather than a count, so applying it several times has
                    // the same effect as once, and the revert clears magnetism even if something
                    // else had also enabled it.
                    KingVariables._characterMagnetItems.MagnetCoins = true;
                },
                (behaviour) =>
                {
                    KingVariables._characterMagnetItems.MagnetCoins = false;
                })
        },
        {
            PerkId.CritRate5,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la probabilidad de critico un 5%",
                (behaviour) =>
                {
                    KingVariables._critRate += 5;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 5;
                })
        },
        {
            PerkId.MoneyOnDeath1,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la cantidad de monedas que recibes",
                (behaviour) =>
                {
                    // Counter perks only raise a tally in KingVariables; the coin amount itself is
                    // computed wherever _moreCoinsPerks is read.
                    KingVariables._moreCoinsPerks++;
                },
                (behaviour) =>
                {
                    KingVariables._moreCoinsPerks--;
                })
        },
        {
            PerkId.CritRate6,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la probabilidad de critico un 5%",
                (behaviour) =>
                {
                    KingVariables._critRate += 5;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 5;
                })
        },
        {
            PerkId.MoneyOnDeath2,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la cantidad de monedas que recibes",
                (behaviour) =>
                {
                    KingVariables._moreCoinsPerks++;
                },
                (behaviour) =>
                {
                    KingVariables._moreCoinsPerks--;
                })
        },
        {
            PerkId.CritRate7,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta la probabilidad de critico un 5%",
                (behaviour) =>
                {
                    KingVariables._critRate += 5;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 5;
                })
        },
        {
            PerkId.ArrowAerialRecover,
            new Perk(
                PerkType.Standard,
                1,
                "Hasta un despues de efectuar un 'Aerial Recover' tu siguiente disparode flecha no consume munición",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.RangedDamage1,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de las armas a distancia un 10%",
                (behaviour) =>
                {
                    // Uses the same shared percentage field as the melee perks, adding 10 per
                    // target component.
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.RangedDamage2,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de las armas a distancia un 10%",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.RangedDamage3,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de las armas a distancia un 10%",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.ExplosionOnCrit,
            new Perk(
                PerkType.Standard,
                2,
                "ExplosionOnCrit desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.RangedDamage4,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de las armas a distancia un 10%",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.BulletTimeDuration1,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el 'bullet time' al disparar con el arco en 0.5s",
                (behaviour) =>
                {
                    // Each of the two bullet time perks adds one to the tally, so owning both and
                    // applying each once leaves it at 2.
                    KingVariables._extraBulletTimePerks++;
                },
                (behaviour) =>
                {
                    KingVariables._extraBulletTimePerks--;
                })
        },
        {
            PerkId.ArrowCD1,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce the reload time of the arrows by 0.25s",
                (behaviour) =>
                {
                    // The arrow reload perks likewise raise a counter instead of changing a
                    // duration here.
                    KingVariables._arrowCDPerks++;
                },
                (behaviour) =>
                {
                    KingVariables._arrowCDPerks--;
                })
        },
        {
            PerkId.CelestialArrow,
            new Perk(
                PerkType.Standard,
                2,
                "Celestial Arrow Desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.RangedDamage5,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de las armas a distancia un 10%",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.BulletTimeDuration2,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el 'bullet time' al disparar con el arco en 0.5s",
                (behaviour) =>
                {
                    KingVariables._extraBulletTimePerks++;
                },
                (behaviour) =>
                {
                    KingVariables._extraBulletTimePerks--;
                })
        },
        {
            PerkId.ArrowCD2,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce the reload time of the arrows by 0.25s",
                (behaviour) =>
                {
                    KingVariables._arrowCDPerks++;
                },
                (behaviour) =>
                {
                    KingVariables._arrowCDPerks--;
                })
        },
        {
            PerkId.PowerArrow,
            new Perk(
                PerkType.Standard,
                1,
                "Power Arrow desc.",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.AutoReloadArrow,
            new Perk(
                PerkType.Standard,
                1,
                "AutoReloadArrow desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.BigCritDamage1,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño critico un 50%",
                (behaviour) =>
                {
                    // The two BigCritDamage perks add 50 each; together with the five standard
                    // crit damage perks (20, 10, 20, 10, 10) the tree can add 170.
                    KingVariables._critDamage += 50;
                },
                (behaviour) =>
                {
                    KingVariables._critDamage -= 50;
                })
        },
        {
            PerkId.GhostArrow,
            new Perk(
                PerkType.Standard,
                3,
                "GhostArrow desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.DashCD3,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce el tiempo de reutilizatición del dash 0.233s",
                (behaviour) =>
                {
                    if (behaviour is CharacterDash characterDash)
                        characterDash.DashCooldown -= 0.233f;
                },
                (behaviour) =>
                {
                    if (behaviour is CharacterDash characterDash)
                        characterDash.DashCooldown += 0.233f;
                })
        },
        {
            PerkId.ImmuneDuration1,
            new Perk(
                PerkType.Standard,
                1,
                "Increase invincibility duration by 0.5s",
                (behaviour) =>
                {
                    // Counts immunity perks; two owned and applied once each leave
                    // _extraImmuneTimePerks at 2.
                    KingVariables._extraImmuneTimePerks++;
                },
                (behaviour) =>
                {
                    KingVariables._extraImmuneTimePerks--;
                })
        },
        {
            PerkId.HealSpeed1,
            new Perk(
                PerkType.Standard,
                1,
                "HealSpeed1 desc",
                (behaviour) =>
                {
                    // Counts heal speed perks the same way, adding one per application.
                    KingVariables._healSpeedPerks++;
                },
                (behaviour) =>
                {
                    KingVariables._healSpeedPerks--;
                })
        },
        {
            PerkId.BloodCost1,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce the BloodCost of all ofensive abilities",
                (behaviour) =>
                {
                    // Blood cost reductions are whole percentages read by CheckFinalBloodCost; the
                    // four standard perks add 5 each, for 20 in total.
                    KingVariables._bloodCostTotalReduction += 5;
                },
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction -= 5;
                })
        },
        {
            PerkId.BloodOnDeath,
            new Perk(
                PerkType.Standard,
                2,
                "Enemies drop more blood on death",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.BloodCost2,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce the BloodCost of all ofensive abilities",
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction += 5;
                },
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction -= 5;
                })
        },
        {
            PerkId.HealKnockBack,
            new Perk(
                PerkType.Standard,
                1,
                "HealKnockBack desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.BloodOnReceiveHit,
            new Perk(
                PerkType.Standard,
                1,
                "BloodOnReceiveHit desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.MagnetBlood,
            new Perk(
                PerkType.Standard,
                2,
                "Ahora el Iman tambien atrae la sangre derramada por los enemigos",
                (behaviour) =>
                {
                    // Turns on blood magnetism with a fixed flag; the revert turns it off
                    // outright.
                    KingVariables._characterMagnetItems.MagnetHealingBlood = true;
                },
                (behaviour) =>
                {
                    KingVariables._characterMagnetItems.MagnetHealingBlood = false;
                })
        },
        {
            PerkId.ImmuneDuration2,
            new Perk(
                PerkType.Standard,
                1,
                "Increase invincibility duration by 0.5s",
                (behaviour) =>
                {
                    KingVariables._extraImmuneTimePerks++;
                },
                (behaviour) =>
                {
                    KingVariables._extraImmuneTimePerks--;
                })
        },
        {
            PerkId.BloodCost3,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce the BloodCost of all ofensive abilities",
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction += 5;
                },
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction -= 5;
                })
        },
        {
            PerkId.AutoReloadWhenHeal,
            new Perk(
                PerkType.Standard,
                1,
                "AutoReloadWhenHeal desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.BloodCost4,
            new Perk(
                PerkType.Standard,
                1,
                "Reduce the BloodCost of all ofensive abilities",
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction += 5;
                },
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction -= 5;
                })
        },
        {
            PerkId.HealSpeed2,
            new Perk(
                PerkType.Standard,
                1,
                "Decrease Healing cast time by 0.25s",
                (behaviour) =>
                {
                    KingVariables._healSpeedPerks++;
                },
                (behaviour) =>
                {
                    KingVariables._healSpeedPerks--;
                })
        },
        {
            PerkId.GuardianAngel,
            new Perk(
                PerkType.Standard,
                1,
                "You have a 5% chance to not die when receiving fatal damage",
                (behaviour) =>
                {
                    // Both delegates do the same thing because the HUD re-checks availability
                    // against the current perk state; the null check skips the call when no HUD
                    // instance exists.
                    if (GuardianAngelHUD.Instance != null)
                    {
                        GuardianAngelHUD.Instance.CheckAvailability();
                    }
                },
                (behaviour) =>
                {
                    if (GuardianAngelHUD.Instance != null)
                    {
                        GuardianAngelHUD.Instance.CheckAvailability();
                    }
                })
        },
        {
            PerkId.TheDoctor,
            new Perk(
                PerkType.Standard,
                3,
                "thedoctor Desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.SlashAerialRecover,
            new Perk(
                PerkType.Standard,
                1,
                "Next attack after aerial recover slash",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.MeleeAttackSpeed1,
            new Perk(
                PerkType.Standard,
                1,
                "Increase melee attack speed",
                (behaviour) =>
                {
                    // Counts melee attack speed perks; each application adds one to
                    // _basicAttackSpeedPerks.
                    KingVariables._basicAttackSpeedPerks++;
                },
                (behaviour) =>
                {
                    KingVariables._basicAttackSpeedPerks--;
                })
        },
        {
            PerkId.DamageAfterDash,
            new Perk(
                PerkType.Standard,
                1,
                "Increase 30% damage during 2 second after a critical hit",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.KnockBackIncrease,
            new Perk(
                PerkType.Standard,
                1,
                "KnockBackIncrease desc",
                (behaviour) =>
                {
                    // Changes the x component in place, which compiles only because
                    // DamageCausedKnockbackForce is a field rather than a property; each
                    // application adds 20.
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedKnockbackForce.x += 20;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedKnockbackForce.x -= 20;
                })
        },
        {
            PerkId.CritSlash,
            new Perk(
                PerkType.Standard,
                2,
                "CritSlash desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.MoreDamageWhenLowHP,
            new Perk(
                PerkType.Standard,
                1,
                "MoreDamageWhenLowHP desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.CritDamage4,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño critico un 10%",
                (behaviour) =>
                {
                    KingVariables._critDamage += 10;
                },
                (behaviour) =>
                {
                    KingVariables._critDamage -= 10;
                })
        },
        {
            PerkId.MeleeDamage4,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de armas cuerpo a cuerpo un 10%",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.BruteForce,
            new Perk(
                PerkType.Standard,
                2,
                "Aumenta el daño de armas cuerpo a cuerpo un 50%",
                (behaviour) =>
                {
                    // Adds 25 to the same damage percentage field used by the melee and ranged
                    // perks.
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 25;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 25;
                })
        },
        {
            PerkId.CritDamage5,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño critico un 10%",
                (behaviour) =>
                {
                    KingVariables._critDamage += 10;
                },
                (behaviour) =>
                {
                    KingVariables._critDamage -= 10;
                })
        },
        {
            PerkId.MoreDamageWhenFullHP,
            new Perk(
                PerkType.Standard,
                1,
                "MoreDamageWhenFullHP desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.MeleeDamage5,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño de armas cuerpo a cuerpo un 10%",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.MeleeAttackSpeed2,
            new Perk(
                PerkType.Standard,
                1,
                "MeleeAttackSpeed2 desc",
                (behaviour) =>
                {
                    KingVariables._basicAttackSpeedPerks++;
                },
                (behaviour) =>
                {
                    KingVariables._basicAttackSpeedPerks--;
                })
        },
        {
            PerkId.KnockBackImmune,
            new Perk(
                PerkType.Standard,
                1,
                "KnockBackImmune desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.BigCritDamage2,
            new Perk(
                PerkType.Standard,
                1,
                "Aumenta el daño critico un 50%",
                (behaviour) =>
                {
                    KingVariables._critDamage += 50;
                },
                (behaviour) =>
                {
                    KingVariables._critDamage -= 50;
                })
        },
        {
            PerkId.DarkPower,
            new Perk(
                PerkType.Standard,
                3,
                "DarkPower desc",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ItemSlot1,
            new Perk(
                PerkType.ItemSlot,
                0,
                "Permite equipar un objeto",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ItemSlot2,
            new Perk(
                PerkType.ItemSlot,
                0,
                "Permite equipar un objeto",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ItemSlot3,
            new Perk(
                PerkType.ItemSlot,
                0,
                "Permite equipar un objeto",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ItemSlot4,
            new Perk(
                PerkType.ItemSlot,
                0,
                "Permite equipar un objeto",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ItemSlot5,
            new Perk(
                PerkType.ItemSlot,
                0,
                "Permite equipar un objeto",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ItemSlot6,
            new Perk(
                PerkType.ItemSlot,
                0,
                "Permite equipar un objeto",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.CrosshairBob,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "CrosshairBob",
                description: "CrosshairBob",
                (behaviour) =>
                {
                    // Sets a static flag on BowController, so the behaviour argument is irrelevant
                    // and repeated applies are harmless.
                    BowController.AutoAim = true;
                },
                (behaviour) =>
                {
                    BowController.AutoAim = false;
                })
        },
        {
            PerkId.ClawStatic,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "ClawStatic",
                description: "ClawStatic",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.MeeleDamageGem1,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "MeeleDamageGem1",
                description: "MeeleDamageGem1",
                (behaviour) =>
                {
                    // The gem adds 25 to a DamageOnTouch target, matching the BruteForce
                    // increment.
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 25;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 25;
                })
        },
        {
            PerkId.BloodCostGem1,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "BloodCostGem1",
                description: "BloodCostGem1",
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction += 5;
                },
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction -= 5;
                })
        },
        {
            PerkId.CritRateGem1,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "CritRateGem1",
                description: "CritRateGem1",
                (behaviour) =>
                {
                    KingVariables._critRate += 10;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 10;
                })
        },
        {
            PerkId.CritDamageGem1,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "CritDamageGem1",
                description: "CritDamageGem1",
                (behaviour) =>
                {
                    // Adds 35 to the shared crit damage figure, on top of whatever the tree perks
                    // contribute.
                    KingVariables._critDamage += 35;
                },
                (behaviour) =>
                {
                    KingVariables._critDamage -= 35;
                })
        },
        {
            PerkId.RangedDamageGem1,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "RangedDamageGem1",
                description: "RangedDamageGem1",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent += 10;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                        damageOnTouch.DamageCausedIncreasePercent -= 10;
                })
        },
        {
            PerkId.CooldownDarkShield,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "BigMagnet",
                description: "BigMagnet",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.PersistentSoul,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "PersistentSoul",
                description: "PersistentSoul",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.AdderJump,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "AdderJump",
                description: "AdderJump",
                (behaviour) =>
                {
                    // Passes a key and a bool to SetTotalJump, so the jump component receives an
                    // on/off request for this named source rather than a raw count.
                    KingVariables._characterJump.SetTotalJump("AdderJump", true);
                },
                (behaviour) =>
                {
                    KingVariables._characterJump.SetTotalJump("AdderJump", false);
                })
        },
        {
            PerkId.BigDamageSmallResistance,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "BigDamageSmallResistance",
                description: "BigDamageSmallResistance",
                (behaviour) =>
                {
                    // Works on two kinds of target: a DamageOnTouch gets +100 percent, while a
                    // OneHitTarget has its GameObject shown; any other behaviour only reaches the
                    // static flag below.
                    if (behaviour is DamageOnTouch damageOnTouch)
                    {
                        damageOnTouch.DamageCausedIncreasePercent += 100;
                    }
                    else if (behaviour is OneHitTarget oneHitTarget)
                    {
                        oneHitTarget.gameObject.SetActive(true);
                    }

                    // Runs for every target, whatever its type, so the static flag is set as many
                    // times as there are targets, which leaves the same result as setting it once.
                    Health.KingMaxDamageReceived = true;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch damageOnTouch)
                    {
                        damageOnTouch.DamageCausedIncreasePercent -= 100;
                    }
                    else if (behaviour is OneHitTarget oneHitTarget)
                    {
                        oneHitTarget.gameObject.SetActive(false);
                    }
                    
                    Health.KingMaxDamageReceived = false;
                })
        },
        {
            PerkId.SnipedArrow,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "SnipedArrow",
                description: "SnipedArrow",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.PierceArrow,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "PierceArrow",
                description: "PierceArrow",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.MultiShot,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "MultiShot",
                description: "MultiShot",
                (behaviour) =>
                {
                    // Unlike the other damage entries, apply lowers the percentage and revert
                    // raises it; a target at 0 drops to -75 while this item is applied.
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercent -= 75;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercent += 75;
                })
        },
        {
            PerkId.InverseTPArrow,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "InverseTPArrow",
                description: "InverseTPArrow",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.CritSoul,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "CritSoul",
                description: "CritSoul",
                (behaviour) =>
                {
                    KingVariables._critRate += 20;
                },
                (behaviour) =>
                {
                    KingVariables._critRate -= 20;
                })
        },
        {
            PerkId.MegaMagnet,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "MegaMagnet",
                description: "MegaMagnet",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.WarlockSoul,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "WarlockSoul",
                description: "WarlockSoul",
                (behaviour) =>
                {
                    // Unity's implicit bool conversion is false for a null or destroyed healing
                    // component, so the call only happens when the component is alive.
                    if (KingVariables._characterHealing)
                        KingVariables._characterHealing.TryPlayWarlockSoulHeal();
                },
                (behaviour) =>
                {
                    if (KingVariables._characterHealing)
                        KingVariables._characterHealing.TryStopWarlockSoulHeal();
                })
        },
        {
            PerkId.TheVampire,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "TheVampire",
                description: "TheVampire",
                (behaviour) =>
                {
                    // Sets a static flag, so the target list does not matter and repeated applies
                    // leave the same state.
                    KingVariables._theVampireGemEquiped = true;
                },
                (behaviour) =>
                {
                    KingVariables._theVampireGemEquiped = false;
                })
        },
        {
            PerkId.ParryShield,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "DamageOnTP",
                description: "DamageOnTP",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.SwordRange1,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "SwordRange1",
                description: "SwordRange1",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.SwordRange2,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "SwordRange2",
                description: "SwordRange2",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ScytheMoreBlood,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "ScytheMoreBlood",
                description: "ScytheMoreBlood",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ScytheInstant,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "ScytheInstant",
                description: "ScytheInstant",
                (behaviour) =>
                {
                    // Only a SkillController target is affected; the flag enables the instant
                    // scythe attack on that controller.
                    if (behaviour is SkillController controller)
                    {
                        controller.scytheInstantAttackAllowed = true;
                    }
                },
                (behaviour) =>
                {
                    if (behaviour is SkillController controller)
                    {
                        controller.scytheInstantAttackAllowed = false;
                    }
                })
        },
        {
            PerkId.AxeRechargeTime,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "AxeRechargeTime",
                description: "AxeRechargeTime",
                (behaviour) =>
                {
                    if (behaviour is SkillController controller)
                    {
                        // Writes an absolute duration rather than an offset, so repeated applies
                        // stay at 0.5.
                        controller.hardAttackLoadDuration = 0.5f;
                    }
                },
                (behaviour) =>
                {
                    if (behaviour is SkillController controller)
                    {
                        // Revert writes 1, so any other value the controller had before apply is
                        // replaced by 1.
                        controller.hardAttackLoadDuration = 1;
                    }
                })
        },
        {
            PerkId.AxeDamage,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "AxeDamage",
                description: "AxeDamage",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercent += 50;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercent -= 50;
                })
        },
        {
            PerkId.SpearSpikeDamage,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "SpearSpikeDamage",
                description: "SpearSpikeDamage",
                (behaviour) =>
                {
                    // Forces crits on the targeted DamageOnTouch through a bool, which applies the
                    // same way however many times it runs.
                    if (behaviour is DamageOnTouch touch)
                        touch.alwaysCrit = true;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.alwaysCrit = false;
                })
        },
        {
            PerkId.SpearWave,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "SpearWave",
                description: "SpearWave",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ShurikenExtraHit1,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "ShurikenExtraHit1",
                description: "ShurikenExtraHit1",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.ShurikenExtraHit2,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "ShurikenExtraHit2",
                description: "ShurikenExtraHit2",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.KatanaHardAttack,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "KatanaHardAttack",
                description: "KatanaHardAttack",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.KatanaNoStun,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "KatanaNoStun",
                description: "KatanaNoStun",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercent += 100;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercent -= 100;
                })
        },
        {
            PerkId.BigDamageWhenFullBlood,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "BigDamageWhenFullBlood",
                description: "BigDamageWhenFullBlood",
                (behaviour) =>
                {
                    // Raises a separate percentage that is kept apart from
                    // DamageCausedIncreasePercent, for hits while blood is full.
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercentWhenFullBlood += 100;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercentWhenFullBlood -= 100;
                })
        },
        {
            PerkId.AutoParried,
            new Perk(
                PerkType.ItemPurple,
                0,
                name: "AutoParried",
                description: "AutoParried",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.Cronofragment,
            new Perk(
                PerkType.ItemRed,
                0,
                name: "Cronofragment",
                description: "Cronofragment",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.TheImperator,
            new Perk(
                PerkType.ItemRed,
                0,
                name: "TheImperator",
                description: "TheImperator",
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercent += 100;
                },
                (behaviour) =>
                {
                    if (behaviour is DamageOnTouch touch)
                        touch.DamageCausedIncreasePercent -= 100;
                })
        },
        {
            PerkId.Archer,
            new Perk(
                PerkType.ItemRed,
                0,
                name: "Archer",
                description: "Archer",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.BigBloodCost,
            new Perk(
                PerkType.ItemRed,
                0,
                name: "BigBloodCost",
                description: "BigBloodCost",
                (behaviour) =>
                {
                    // The largest blood cost reduction here; with the four tree perks and the gem,
                    // the total comes to 20 + 5 + 50 = 75.
                    KingVariables._bloodCostTotalReduction += 50;
                },
                (behaviour) =>
                {
                    KingVariables._bloodCostTotalReduction -= 50;
                })
        },
        {
            PerkId.DashReloadArrow,
            new Perk(
                PerkType.ItemRed,
                0,
                name: "DashReloadArrow",
                description: "DashReloadArrow",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.TheLordVampire,
            new Perk(
                PerkType.ItemRed,
                0,
                name: "TheLordVampire",
                description: "TheLordVampire",
                (behaviour) =>
                {
                    // Sets a static flag; the revert clears it whether or not TheVampire's flag is
                    // also set.
                    KingVariables._theLordVampireGemEquiped = true;
                },
                (behaviour) =>
                {
                    KingVariables._theLordVampireGemEquiped = false;
                })
        },
        {
            PerkId.PotionsChance,
            new Perk(
                PerkType.ItemWhite,
                0,
                name: "PotionsChance",
                description: "PotionsChance",
                (behaviour) => { },
                (behaviour) => { })
        },
        {
            PerkId.DodgeInvulnerable,
            new Perk(
                PerkType.ItemRed,
                0,
                name: "Dodge",
                description: "Dodge",
                (behaviour) =>
                {
                    // Enables the dodge on a CharacterDash target; other target types are ignored.
                    if (behaviour is CharacterDash dash)
                        dash.DodgeAvailable = true;
                },
                (behaviour) =>
                {
                    if (behaviour is CharacterDash dash)
                        dash.DodgeAvailable = false;
                })
        }
    };

    /// <summary>
    /// Applies every perk listed on one PerkApply to its targets; ApplyPerk skips perks that are
    /// not acquired, so the list can name perks the player does not own yet. Calling this again for
    /// the same PerkApply stacks every additive effect a second time.
    /// </summary>
    public static void ApplyPerks(PerkApply perkApply)
    {
        foreach (PerkId perk in perkApply.Perks)
        {
            ApplyPerk(perk, perkApply.ApplyTo);
        }
    }

    /// <summary>
    /// Turns a base blood cost into the cost after the percentage reduction. For example, a base of
    /// 40 with a total reduction of 75 gives 40 - 40 * 75 / 100 = 10.
    /// </summary>
    public static float CheckFinalBloodCost(float baseBloodCost)
    {
        // The product is taken with the float base first, so there is no integer truncation. The
        // result is not clamped, so a reduction of 100 gives 0 and anything above 100 gives a
        // negative cost.
        return baseBloodCost - baseBloodCost * KingVariables._bloodCostTotalReduction / 100;
    }
    
    /// <summary>
    /// Marks a perk as owned, saves the flag, charges its cost and applies it right away to every
    /// PerkApply that lists it. Repeat calls for an owned perk return early, so the cost is only
    /// charged once.
    /// </summary>
    public static void AcquirePerk(PerkId perkId)
    {
        // Start is always owned after Awake, so acquiring it is skipped rather than charging or
        // saving anything.
        if (perkId == PerkId.Start)
            return;

        // The dictionary indexer throws KeyNotFoundException for an id with no entry, so the null
        // test below only catches an entry whose stored value is null.
        Perk perk = Perks[perkId];
        if (perk == null || perk.Acquired)
            return;

        // The flag and the new point total are saved before the in-memory state changes, using the
        // point value read before the subtraction so both writes agree.
        ESAsync.Save("Perks." + perkId, true);

        // No balance check is made here, so the points can go negative if the caller has not
        // checked that the cost is affordable.
        ESAsync.Save("DarkMatter.CurrentAbilityPoints", GameManager.Instance.currentAbilityPoints - perk.Cost);
        GameManager.Instance.currentAbilityPoints -= perk.Cost;
        
        // Must happen before the apply loop, because ApplyPerk returns at once for a perk that is
        // not acquired.
        perk.Acquired = true;

        // Passing true includes inactive objects, so disabled targets get the effect too and show
        // it when they are enabled again.
        PerkApply[] perkApplies = FindObjectsOfType<PerkApply>(true);
        foreach (PerkApply perkApply in perkApplies)
        {
            // Only PerkApply components whose list names this id receive the effect, once for each
            // of their targets.
            if (perkApply.Perks.Contains(perkId))
            {
                ApplyPerk(perkId, perkApply.ApplyTo);
            }
        }
    }

    /// <summary>
    /// Mirror of AcquirePerk: clears the flag, gives back the cost and reverts the effect on every
    /// PerkApply that lists the perk; refunding a perk that is not owned does nothing.
    /// </summary>
    public static void RefundPerk(PerkId perkId)
    {
        if (perkId == PerkId.Start)
            return;

        Perk perk = Perks[perkId];
        if (perk == null || !perk.Acquired)
            return;

        // The saved point total is the current total plus the cost, which matches the in-memory
        // addition on the next line.
        ESAsync.Save($"Perks.{perkId}", false);

        ESAsync.Save("DarkMatter.CurrentAbilityPoints", GameManager.Instance.currentAbilityPoints + perk.Cost);
        GameManager.Instance.currentAbilityPoints += perk.Cost;
        
        // Cleared before the revert loop, because RevertPerk only runs its delegates for perks
        // that are not acquired.
        perk.Acquired = false;

        // Inactive objects are included, just as in AcquirePerk, so each target that received the
        // apply also receives the revert.
        PerkApply[] perkApplies = FindObjectsOfType<PerkApply>(true);
        foreach (PerkApply perkApply in perkApplies)
        {
            if (perkApply.Perks.Contains(perkId))
            {
                RevertPerk(perkId, perkApply.ApplyTo);
            }
        }
    }

    /// <summary>
    /// Unlocks the first item slot that is not yet owned, in the dictionary's enumeration order;
    /// nothing is charged and no effects are applied, since slot entries have no actions.
    /// </summary>
    public static void AcquireItemSlot()
    {
        // None stays the id only when no free slot is found, and the null check below returns
        // before it would be saved.
        PerkId perkId = PerkId.None;
        Perk perk = null;

        // Dictionary enumeration order is not guaranteed by the type, so which slot counts as
        // first depends on the order the table enumerates in.
        foreach (KeyValuePair<PerkId, Perk> p in Perks)
        {
            if (p.Value.PerkType == PerkType.ItemSlot && !p.Value.Acquired)
            {
                perkId = p.Key;
                perk = p.Value;
                break;
            }
        }

        // When all six slots are already owned, nothing is saved or changed.
        if (perk == null)
            return;

        // Only the flag is saved here, with no point change, because every slot costs 0.
        ESAsync.Save("Perks." + perkId, true);
        perk.Acquired = true;
    }
    
    /// <summary>
    /// The NaughtyAttributes Button attribute marks this method for an inspector button. It
    /// reverts, refunds and un-saves every owned Standard perk except Start, leaving item perks and
    /// slots as they are.
    /// </summary>
    [Button]
    public static void ResetPerks()
    {
        // Collected once before the loop and reused for every perk, including inactive objects.
        PerkApply[] perkApplies = FindObjectsOfType<PerkApply>(true);
        foreach (KeyValuePair<PerkId, Perk> p in Perks)
        {
            //Los Items no se resetean (por enunciado)
            if (p.Key != PerkId.Start && p.Value.PerkType == PerkType.Standard && p.Value.Acquired)
            {
                // Cleared before the revert so that RevertPerk's gate lets the delegates run.
                p.Value.Acquired = false;

                foreach (PerkApply perkApply in perkApplies)
                {
                    if (perkApply.Perks.Contains(p.Key))
                    {
                        RevertPerk(p.Key, perkApply.ApplyTo);
                    }
                }

                // The flag and points are saved for each perk in turn; each save writes the
                // current total plus this perk's cost, so the last write holds the full refund.
                ESAsync.Save($"Perks.{p.Key}", false);
                ESAsync.Save("DarkMatter.CurrentAbilityPoints", GameManager.Instance.currentAbilityPoints + p.Value.Cost);
                GameManager.Instance.currentAbilityPoints += p.Value.Cost;
            }
        }
    }

    /// <summary>
    /// Same selection and revert as ResetPerks, but nothing is saved and no points are returned.
    /// Only the runtime effects and flags are undone, and the saved flags stay true, so the next
    /// Awake marks those perks as owned again.
    /// </summary>
    public static void ResetPerksWhenAwake()
    {
        PerkApply[] perkApplies = FindObjectsOfType<PerkApply>(true);
        foreach (KeyValuePair<PerkId, Perk> p in Perks)
        {
            //Los Items no se resetean (por enunciado)
            if (p.Key != PerkId.Start && p.Value.PerkType == PerkType.Standard && p.Value.Acquired)
            {
                // Must come before the revert loop; with the flag still true, RevertPerk would
                // return without undoing anything.
                p.Value.Acquired = false;

                foreach (PerkApply perkApply in perkApplies)
                {
                    if (perkApply.Perks.Contains(p.Key))
                    {
                        RevertPerk(p.Key, perkApply.ApplyTo);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs a perk's apply delegate on each target, but only when the id is in the table and
    /// already marked acquired.
    /// </summary>
    private static void ApplyPerk(PerkId perkId, MonoBehaviour[] behaviours)
    {
        // The ContainsKey check keeps an unknown id from throwing, unlike the direct indexer used
        // in AcquirePerk and RefundPerk.
        if (!Perks.ContainsKey(perkId) || !Perks[perkId].Acquired)
            return;

        foreach (MonoBehaviour behaviour in behaviours)
        {
            // Unity's overloaded equality also treats destroyed components as null, so stale
            // entries in a target array are skipped.
            if (behaviour == null) continue;

            // Each target gets its own call, so a target listed twice in one array receives the
            // effect twice.
            Perks[perkId].ApplyAction(behaviour);
        }
    }

    /// <summary>
    /// Runs a perk's revert delegate on each target, but only when the perk is known and no longer
    /// acquired; callers have to clear Acquired first.
    /// </summary>
    private static void RevertPerk(PerkId perkId, MonoBehaviour[] behaviours)
    {
        // The gate is the reverse of ApplyPerk's, so a perk that is still owned cannot have its
        // effect removed through this path.
        if (!Perks.ContainsKey(perkId) || Perks[perkId].Acquired)
            return;

        foreach (MonoBehaviour behaviour in behaviours)
        {
            if (behaviour == null) continue;

            Perks[perkId].RevertAction(behaviour);
        }
    }

    /// <summary>
    /// Loads the shared ownership flags from the save store whenever any KingPerks instance wakes,
    /// overwriting whatever was held in memory. It does not run any apply delegates.
    /// </summary>
    private void Awake()
    {
        foreach (KeyValuePair<PerkId, Perk> p in Perks)
        {
            // Start is forced to owned without reading the store; every other entry reads its
            // saved key and defaults to false when the key is absent.
            p.Value.Acquired = p.Key == PerkId.Start || ESAsync.Load("Perks." + p.Key, false);
        }
    }
}
