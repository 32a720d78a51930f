/*
 * When triggered, this tower trap waits activeDelay seconds, plays its shoot feedback and sets its
 * animator status to 1. Separate methods toggle DamageOnTouch, and also the collider in the
 * boss-rush variant.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class TowerTrap : Trap
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    [SerializeField] private float activeDelay;
    [SerializeField] private bool bossRushVariant;
    [SerializeField] private MMFeedbacks shootFeedbacks;

    private Animator _animator;
    private KillPlayerOnTouch _killPlayer;
    
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _killPlayer = GetComponent<KillPlayerOnTouch>();
    }

    public override void OnActiveTrap()
    {
        // Invoke delays Active by activeDelay seconds on this component.
        Invoke(nameof(Active), activeDelay);
    }

    private void Active()
    {
        shootFeedbacks?.PlayFeedbacks();
        _animator.SetInteger(AnimatorStatus, 1);
    }
    
    /// <summary>
    /// Turns on DamageOnTouch, plus the Collider2D in the boss-rush variant. DisableDamage reverses
    /// this and also sets status 4.
    /// </summary>
    private void EnableDamage()
    {
        if (bossRushVariant)
        {
            GetComponent<Collider2D>().enabled = true;    
        }
        GetComponent<DamageOnTouch>().enabled = true;
    }

    private void DisableDamage()
    {
        if (bossRushVariant)
        {
            GetComponent<Collider2D>().enabled = false;    
        }
        GetComponent<DamageOnTouch>().enabled = false;
        _animator.SetInteger(AnimatorStatus, 4);
    }
}
