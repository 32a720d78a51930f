/*
 * Couples the defender shield's animation and hit response to the owning character's health. Start
 * caches the Health of the IController above it and subscribes OnHit to the shield's zero-damage
 * hits. OpenShield and CloseShield are called by MecDefensorController; each sets the shield
 * animator bool and the character's invulnerability together. OnHit points the impact pivot at
 * whoever hit the shield before playing the impact feedback.
 */
using UnityEngine;

public class MecDefensorShield : MonoBehaviour
{
    [SerializeField] private Animator shieldAnimator;
    [SerializeField] private MoreMountains.CorgiEngine.Health shieldHealth;
    [SerializeField] private Transform beamTargetPivot;
    [SerializeField] private Transform beamTarget;
    [SerializeField] private Transform impactTargetPivot;
    [SerializeField] private Transform impactTarget;
    [SerializeField] private MecDefensorController defensorController;

    [Header("Feedbacks")]
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks impactFeedbacks;

    private static readonly int AnimatorShield = Animator.StringToHash("Shield");

    private MoreMountains.CorgiEngine.Health _characterHealth;

    public Transform BeamTargetPivot => beamTargetPivot;
    public Transform BeamTarget => beamTarget;
    public DefenseTowerBeamController BeamController { get; set; }
    public MoreMountains.Feedbacks.MMFeedbacks ImpactFeedbacks { get => impactFeedbacks; set => impactFeedbacks = value; }

    private void Start()
    {
        // GetComponentInParent also checks this object. OpenShield and CloseShield use this cached
        // value, so they must not be called before Start has run.
        _characterHealth = GetComponentInParent<IController>().Health;
        shieldHealth.OnHitZeroDamage += OnHit;
    }

    void OnHit(MoreMountains.CorgiEngine.Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        // Como el daño nos lo realiza en campo abierto, cojo el centro de la cabeza de la mec en lugar de calcular desde los pies del rey
        float angle = Vector2.SignedAngle(Vector2.right, instigator.transform.position - transform.position);

        // Rotating the pivot about Z by that angle aims the impact target at the hitter.
        impactTargetPivot.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

        impactFeedbacks?.PlayFeedbacks();
    }

    public void OpenShield()
    {
        shieldAnimator.SetBool(AnimatorShield, true);

        _characterHealth.Invulnerable = true;
    }

    public void CloseShield()
    {
        shieldAnimator.SetBool(AnimatorShield, false);

        _characterHealth.Invulnerable = false;
    }
}
