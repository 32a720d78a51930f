/*
 * Provides a shield for a character that a tower beam can open and close. OpenShield makes the
 * owning character's Health invulnerable at once. CloseShield plays the closing animation and
 * lifts invulnerability half a second later. A zero-damage hit on the shield's own Health turns
 * the impact pivot toward the attacker and plays the impact feedbacks.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class DefenseTowerBeanShield : MonoBehaviour
{
    [SerializeField]
    private Animator shieldAnimator;

    [SerializeField]
    private Health shieldHealth;
    
    [SerializeField]
    private Health characterHealth;

    [SerializeField]
    private Transform beamTargetPivot;
    [SerializeField]
    private Transform beamTarget;
    
    [SerializeField]
    private Transform impactTargetPivot;
    [SerializeField]
    private Transform impactTarget;

    [SerializeField]
    [Header("Feedbacks")] private MMFeedbacks impactFeedbacks;

    public Transform BeamTargetPivot => beamTargetPivot;
    public Transform BeamTarget => beamTarget;
    public DefenseTowerBeamController BeamController { get; set; }

    private static readonly int AnimatorShield = Animator.StringToHash("Shield");

    public Health CharacterHealth => characterHealth;

    public MMFeedbacks ImpactFeedbacks
    {
        get => impactFeedbacks;
        set => impactFeedbacks = value;
    }

    private void Start()
    {
        if (characterHealth is null)
        {
            // When no character Health is assigned, it falls back to the Health of the IController
            // above it.
            characterHealth = GetComponentInParent<IController>().Health;
        }
        shieldHealth.OnHitZeroDamage += OnHit;
    }

    private void OnHit(Health receiver, GameObject instigator, int damage, float flickerDuration,
                       float invincibilityDuration)
    {
        // Points the impact effect from the pivot toward the object that struck the shield.
        var angle = Vector2.SignedAngle(Vector2.right, instigator.transform.position - impactTargetPivot.position);
        impactTargetPivot.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        impactFeedbacks?.PlayFeedbacks();
    }

    public void OpenShield()
    {
        shieldAnimator.SetBool(AnimatorShield, true);
        characterHealth.Invulnerable = true;
    }

    public void CloseShield()
    {
        shieldAnimator.SetBool(AnimatorShield, false);
        // The coroutine runs on the LevelManager, so invulnerability is still removed even if this
        // object is disabled or destroyed during the wait.
        LevelManager.Instance.StartCoroutine(CloseShieldCoroutine());
    }

    private IEnumerator CloseShieldCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        characterHealth.Invulnerable = false;
    }
}
