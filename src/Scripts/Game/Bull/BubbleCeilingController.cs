/*
 * On the first frame the controller reports being grounded, sets animator status to 1 and, on
 * Mythic boss difficulty, plays the explosion feedbacks. _justGrounded is never reset, so this
 * happens once per object.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class BubbleCeilingController : MonoBehaviour
{
    [SerializeField] private MMFeedbacks mythicExplosionFeedbacks;
    private Animator _animator;
    private CorgiController _corgicontroller;
    private bool _justGrounded;

    private void Awake()
    {
        _corgicontroller = GetComponent<CorgiController>();
        _animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (_corgicontroller.State.IsGrounded && !_justGrounded)
        {
            _justGrounded = true;
            _animator.SetInteger("status", 1);

            if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                mythicExplosionFeedbacks.Play(true);
            }
        }
    }

    /// <summary>
    /// Destroys the parent GameObject, and this object with it.
    /// </summary>
    private void DestroyBubble() => Destroy(gameObject.transform.parent.gameObject);
}
