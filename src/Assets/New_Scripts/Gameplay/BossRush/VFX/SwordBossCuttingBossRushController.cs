/*
 * Plays one timed cut. It shows a warning, turns on the damage collider for a set time, plays a
 * vanish animation, and destroys itself. A caller must start ActivateCoroutine. With warningTime
 * 0.8 and damageTime 0.2, the object lives 2 seconds.
 */
using System.Collections;
using UnityEngine;


public class SwordBossCuttingBossRushController : MonoBehaviour
{
    [SerializeField] private BoxCollider2D damageCollider;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private Animator animator;
    public float warningTime;
    public float damageTime;
    static readonly int Appear = Animator.StringToHash("Appear");
    static readonly int Attack = Animator.StringToHash("Attack");
    static readonly int Vanish = Animator.StringToHash("Vanish");

    public IEnumerator ActivateCoroutine()
    {
        animator.SetTrigger(Appear);
        yield return new WaitForSeconds(warningTime);
        animator.SetTrigger(Attack);
        // Damage can only happen in the window between this line and the collider being turned
        // off.
        damageCollider.enabled = true;
        yield return new WaitForSeconds(damageTime);
        damageCollider.enabled = false;
        animator.SetTrigger(Vanish);
        // Gives the Vanish animation one second before the object is removed.
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
