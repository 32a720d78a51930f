/*
 * Sets up a floating damage number. It writes the damage as text, picks a color stage from the
 * receiver's remaining health percentage, and picks a type for critical hits. It feeds both values
 * to the animator and destroys the popup after three seconds.
 */
using TMPro;
using UnityEngine;

public class DamagePopup : MonoBehaviour
{
    /// <summary>
    /// These are percent thresholds. Health below redStartPercent gives color 2, health below
    /// yellowStartPercent gives color 1, and anything else gives 0, so yellow must sit above red
    /// for both colors to show.
    /// </summary>
    [SerializeField] [Range(0, 100)] private float yellowStartPercent;
    [SerializeField] [Range(0, 100)] private float redStartPercent;
    [SerializeField] private Animator animator;
    [SerializeField] private TMP_Text text;
    private static readonly int AnimatorColor = Animator.StringToHash("Color");
    private static readonly int AnimatorType = Animator.StringToHash("Type");

    public void Initialize(int damage, bool isCritic, MoreMountains.CorgiEngine.Health damageReceiver)
    {
        text.text = damage.ToString();

        float healthPercent;
        if (damageReceiver.DamagepopupMinimumHealth > 0)
        {
            // With a minimum set, the percentage is taken within a scaled pool of minimum/base
            // times maximum, less the damage taken. Example: minimum 50, base 100, maximum 200 and
            // current 150 give a pool of 100, then 100 minus 50 taken, so 50%.
            healthPercent = ((float) damageReceiver.DamagepopupMinimumHealth /
                              damageReceiver.BaseHealth * damageReceiver.MaximumHealth -
                              (damageReceiver.MaximumHealth - damageReceiver.CurrentHealth)) /
                             ((float) damageReceiver.DamagepopupMinimumHealth / damageReceiver.BaseHealth *
                              damageReceiver.MaximumHealth) *
                             100;
        }
        else
        {
            // The float cast stops integer division, so 30 of 40 gives 75 rather than 0.
            healthPercent = (float)damageReceiver.CurrentHealth/damageReceiver.MaximumHealth * 100;
        }

        if (healthPercent < redStartPercent) animator.SetInteger(AnimatorColor, 2);
        else if (healthPercent < yellowStartPercent) animator.SetInteger(AnimatorColor, 1);
        else animator.SetInteger(AnimatorColor, 0);

        // Type 1 marks a critical hit and 0 a normal one.
        if (isCritic) animator.SetInteger(AnimatorType, 1);
        else animator.SetInteger(AnimatorType, 0);

        Destroy(gameObject, 3f);
    }
}
