/*
 * Abstract base for decisions that caches the commonly used components of the same GameObject in
 * Awake, so subclasses read fields instead of repeating lookups.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public abstract class AIDecisionBrarolio : AIDecision
{
    protected Animator animator;
    protected CorgiController corgiController;
    protected Character character;
    protected CharacterHorizontalMovement characterHorizontalMovement;
    protected CharacterFly characterFly;
    protected Health health;
    protected DamageOnTouch damageOnTouch;
    protected AIBrain aiBrain;

    /// <summary>
    /// Action components are fetched too, which lets a decision read the patrol actions on the same
    /// object.
    /// </summary>
    protected AIActionPatrol aiActionPatrol;
    protected AIActionFlyPatrol aiActionFlyPatrol;
    protected DetectorLineAeternum detectorLineTelvitor;

    /// <summary>
    /// Any component the GameObject lacks leaves its field null. Subclasses that override Awake
    /// must call base to get these references.
    /// </summary>
    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();
        corgiController = GetComponent<CorgiController>();
        character = GetComponent<Character>();
        characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>();
        characterFly = GetComponent<CharacterFly>();
        health = GetComponent<Health>();
        damageOnTouch = GetComponent<DamageOnTouch>();
        aiBrain = GetComponent<AIBrain>();

        aiActionPatrol = GetComponent<AIActionPatrol>();
        aiActionFlyPatrol = GetComponent<AIActionFlyPatrol>();
        detectorLineTelvitor = GetComponent<DetectorLineAeternum>();
    }
}
