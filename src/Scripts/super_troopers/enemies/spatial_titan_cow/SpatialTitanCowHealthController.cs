/*
 * Links every child Health to the main Health. Each child gets twice the main maximum and initial
 * health (main 100 gives children 200) and forwards its hits to the main one, which otherwise
 * stays invulnerable. While the electro shock is live, the king takes the same damage.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using Object = UnityEngine.Object;

public class SpatialTitanCowHealthController : MonoBehaviour
{
    private AIBrain _aiBrain;
    private Health _mainHealth;

    private SpatialTitanCowElectroShockController _electroShock;

    private void Awake()
    {
        _aiBrain = GetComponent<AIBrain>();
        _mainHealth = GetComponent<Health>();
        _electroShock = GetComponent<SpatialTitanCowElectroShockController>();
        foreach (Health component in GetComponentsInChildren<Health>())
        {
            // GetComponentsInChildren includes this object itself, so the main Health has to be
            // skipped.
            if (component.GetInstanceID() == _mainHealth.GetInstanceID()) continue;
            component.MaximumHealth = _mainHealth.MaximumHealth * 2;
            component.InitialHealth = _mainHealth.InitialHealth * 2;
            component.CurrentHealth = _mainHealth.InitialHealth * 2;
            component.OnHitDamage += OnHitDamage;
        }
    }

    private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        // Invulnerability is lifted only for this forwarded hit and set again right after.
        _mainHealth.Invulnerable = false;
        _mainHealth.Damage(damage, instigator, flickerDuration, invincibilityDuration);
        _mainHealth.Invulnerable = true;
        if (_electroShock.DamageEnabled)
        {
            KingVariables._health.Damage(damage, gameObject, 0.5f, 2f, false);
        }
    }
}
