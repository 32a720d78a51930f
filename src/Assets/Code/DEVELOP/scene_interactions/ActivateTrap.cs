/*
 * Sets the activator animator bool Delay seconds after any 2D trigger entry; each entry starts its
 * own delayed coroutine.
 */
using System.Collections;
using UnityEngine;

public class ActivateTrap : MonoBehaviour
{
    public float Delay;

    protected Animator _animator;

    protected virtual void Awake()
    {
        _animator = gameObject.GetComponent<Animator>();
    }

    IEnumerator activateTrap()
    {
        yield return new WaitForSeconds(Delay);

        _animator.SetBool("activator", true);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
         StartCoroutine(activateTrap());
    }
}
