/*
 * Exposes the soul's Animator and pick-up feedbacks, set in the inspector, as read-only
 * properties.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class CharacterSoulTiny : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private MMFeedbacks _pickFeedbacks;
    public Animator Animator => _animator;
    public MMFeedbacks PickFeedbacks => _pickFeedbacks;
}
