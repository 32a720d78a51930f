/*
 * Passes damage taken by child Health components on to the main Health, which otherwise stays
 * invulnerable. Each child starts with double the main maximum and initial health.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class VoidWalkerHealthController : IController
{
    private AIBrain _aiBrain;
    private Health _mainHealth;

    protected override void Awake()
    {
        base.Awake();
        
        _aiBrain = GetComponent<AIBrain>();
        _mainHealth = GetComponent<Health>();

        foreach (var health in GetComponentsInChildren<Health>())
        {
            if (health.GetInstanceID() != _mainHealth.GetInstanceID())
            {
                health.MaximumHealth = _mainHealth.MaximumHealth * 2;
                health.InitialHealth = _mainHealth.InitialHealth * 2;
                health.CurrentHealth = _mainHealth.InitialHealth * 2;
                health.OnHitDamage += OnHitDamage;
            }
        }
    }

    void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        // Invulnerability is lifted only for this one call so a child's hit reaches the main
        // Health, and it is restored right after.
        _mainHealth.Invulnerable = false;
        _mainHealth.Damage(damage, instigator, flickerDuration, invincibilityDuration, false);
        _mainHealth.Invulnerable = true;

        // While the brain is in the "Ball" state, a hit on any part not named "Head" also deals
        // the same damage to the king.
        if (_aiBrain.CurrentState.StateName.Equals("Ball") && !receiver.name.Equals("Head"))
        {
            KingVariables._theKing.GetComponent<Health>()?.Damage(damage, gameObject, .5f, 2, false);
        }
    }
}
