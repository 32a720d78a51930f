/*
 * Base for the boss AI actions. It caches components of its own GameObject once in Awake, so
 * subclasses can use the fields without looking them up. A component the object lacks leaves its
 * field null, which is why AIActionChangeSpeed tests a field before using it. PerformAction does
 * nothing by default.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public abstract class AIActionBrarolio : AIAction
{
    protected Animator animator;
    protected CorgiController corgiController;
    protected Character character;
    protected CharacterHorizontalMovement characterHorizontalMovement;
    protected CharacterFly characterFly;
    protected CharacterGravity characterGravity;
    protected Health health;
    protected DamageOnTouch damageOnTouch;
    protected AIBrain aiBrain;
    protected AIActionPatrol aiActionPatrol;
    protected AIActionFlyPatrol aiActionFlyPatrol;
    protected DetectorLineAeternum detectorLineAeternum;
    protected AutoRespawn autoRespawn;

    /// <summary>
    /// A subclass that overrides Awake must call base.Awake, or every field stays null.
    /// </summary>
    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();
        corgiController = GetComponent<CorgiController>();
        character = GetComponent<Character>();
        characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>();
        characterFly = GetComponent<CharacterFly>();
        characterGravity = GetComponent<CharacterGravity>();
        health = GetComponent<Health>();
        damageOnTouch = GetComponent<DamageOnTouch>();
        aiBrain = GetComponent<AIBrain>();
        aiActionPatrol = GetComponent<AIActionPatrol>();
        aiActionFlyPatrol = GetComponent<AIActionFlyPatrol>();
        detectorLineAeternum = GetComponent<DetectorLineAeternum>();
        autoRespawn = GetComponent<AutoRespawn>();
    }

    public override void PerformAction() { }
}
