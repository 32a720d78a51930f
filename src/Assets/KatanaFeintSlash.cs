/*
 * Delays a slash's damage: Start waits damageDelay seconds, then enables the damage collider,
 * fires the Destroy animator trigger and unparents the object so it stops following its parent.
 */
using System.Collections;
using UnityEngine;

public class KatanaFeintSlash : MonoBehaviour
{
    private static readonly int AnimatorDestroy = Animator.StringToHash("Destroy");
    [SerializeField] private float damageDelay;
    [SerializeField] private Collider2D damageCollider;
    [SerializeField] private Animator animator;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(damageDelay);
        damageCollider.enabled = true;
        animator.SetTrigger(AnimatorDestroy);
        transform.parent = null;
    }
}
