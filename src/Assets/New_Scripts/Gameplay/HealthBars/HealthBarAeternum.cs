/*
 * Slides a health bar transform between a lower and an upper point in proportion to health. Health
 * comes from an assigned Health component, whose hit, death and revive events recalculate the bar.
 * Without one, it comes from the local fields, which change through the properties and the Damage,
 * Heal, Kill and Revive methods. CalculateHealthBarPos only sets a target position, and Update
 * eases the bar toward it each frame.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class HealthBarAeternum : MonoBehaviour
{
    /// <summary>
    /// Units per second that the bar moves toward its target.
    /// </summary>
    [SerializeField] private float healthBarSpeed;
    [Header("References")]
    [SerializeField, NaughtyAttributes.InfoBox("Si se establece un Health, se usará para configurar la barra de vida en lugar de las variables 'maxHealth' y 'currentHealth'", EInfoBoxType.Normal, order = 2)] private Health health;
    [SerializeField] private Transform healthBar;
    [SerializeField] private Transform lowerHealthBarPoint;
    [SerializeField] private Transform upperHealthBarPoint;
    
    [Header("Settings")]
    [SerializeField, HideIf("HealthExists")] private float maxHealth = 90;
    [SerializeField, HideIf("HealthExists")] private float currentHealth = 90;

    public float MaxHealth
    {
        get => maxHealth;
        set{
            maxHealth = value;
            CalculateHealthBarPos();
        }
    }
    public float CurrentHealth
    {
        get => currentHealth;
        set
        {
            currentHealth = value;
            CalculateHealthBarPos();
        }
    }

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks damageFeedbacks;
    [SerializeField] private MMFeedbacks healFeedbacks;
    [SerializeField] private MMFeedbacks deathFeedbacks;
    [SerializeField] private MMFeedbacks reviveFeedbacks;

    /// <summary>
    /// Target position for the bar. Update moves the bar toward it.
    /// </summary>
    private Vector3 _healthBarPos;
    private bool HealthExists => health != null;

    /// <summary>
    /// The target starts at the bar's current position, so nothing moves until the first
    /// calculation.
    /// </summary>
    private IEnumerator Start()
    {
        _healthBarPos = healthBar.position;
        
        if (health != null)
        {
            health.OnHit += OnHit;
            health.OnDeath += OnDeath;
            health.OnRevive += OnRevive;
        }

        yield return null; //Esperar un frame antes de calcular su posición, para asegurarnos de que primero se ejecute 'HealthMax' y 'Health' en Awake
        CalculateHealthBarPos();
    }

    private void Update()
    {
        // MoveTowards never overshoots. At speed 2, a bar 1 unit away arrives in half a second.
        healthBar.position = Vector3.MoveTowards(healthBar.position, _healthBarPos, healthBarSpeed * Time.deltaTime);
    }

    /// <summary>
    /// With the lower point at y 0, the upper point at y 2, and health 45 of 90, the target is y 1.
    /// </summary>
    private void CalculateHealthBarPos()
    {
        if (health)
        {
            // The cast forces float division of the Health component's values.
            _healthBarPos = Vector3.Lerp(lowerHealthBarPoint.position, upperHealthBarPoint.position, (float)health.CurrentHealth / health.MaximumHealth);
        }
        else
        {
            _healthBarPos = Vector3.Lerp(lowerHealthBarPoint.position, upperHealthBarPoint.position, currentHealth / maxHealth);
        }
    }

    private void OnRevive()
    {
        CalculateHealthBarPos();
        reviveFeedbacks?.PlayFeedbacks();
    }

    private void OnDeath()
    {
        CalculateHealthBarPos();
        deathFeedbacks?.PlayFeedbacks();
    }

    private void OnHit()
    {
        CalculateHealthBarPos();
        damageFeedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Acts on the local fields. CalculateHealthBarPos reads the Health component instead whenever
    /// one is assigned.
    /// </summary>
    public void Damage(float damageAmount)
    {
        if (currentHealth <= 0)
        {
            return;
        }

        // Mathf.Abs makes negative amounts damage too. With 10 health and 25 damage, health clamps
        // to 0 and the death feedbacks play as well.
        currentHealth = Mathf.Max(currentHealth - Mathf.Abs(damageAmount), 0f);
        CalculateHealthBarPos();
        damageFeedbacks?.PlayFeedbacks();
        
        if (currentHealth <= 0)
        {
            deathFeedbacks?.PlayFeedbacks();
        }
    }

    public void Heal(float healAmount)
    {
        if (currentHealth >= maxHealth)
        {
            return;
        }
            
        // With 85 health, a heal of 10 clamps to maxHealth 90.
        currentHealth = Mathf.Min(currentHealth + Mathf.Abs(healAmount), maxHealth);
        CalculateHealthBarPos();
        healFeedbacks?.PlayFeedbacks();
    }

    public void Kill()
    {
        if (currentHealth <= 0)
        {
            return;
        }

        currentHealth = 0;
        CalculateHealthBarPos();
        deathFeedbacks?.PlayFeedbacks();
    }

    /// <summary>
    /// Only a dead bar can be revived, and it returns to full health.
    /// </summary>
    public void Revive()
    {
        if (currentHealth > 0)
        {
            return;
        }
        
        currentHealth = maxHealth;
        CalculateHealthBarPos();
        reviveFeedbacks?.PlayFeedbacks();
    }
}
