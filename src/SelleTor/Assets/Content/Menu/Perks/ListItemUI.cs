/*
 * A list entry that caches its RectTransform and Animator in Awake and mirrors its selected flag
 * into the Selected animator bool.
 */
using UnityEngine;

public class ListItemUI : MonoBehaviour
{
    public RectTransform RTransform => this._rectTransform;
    public bool Selected => this._selected;

    private static readonly int AnimatorSelected = Animator.StringToHash("Selected");

    protected RectTransform _rectTransform;
    protected Animator _animator;
    
    private bool _selected;

    protected virtual void Awake()
    {
        this._rectTransform = GetComponent<RectTransform>();
        this._animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Relies on Awake having cached the Animator.
    /// </summary>
    protected virtual void UpdateAnimator()
    {
        this._animator.SetBool(AnimatorSelected, this._selected);
    }

    public virtual void SetSelected(bool selected)
    {
        this._selected = selected;
        UpdateAnimator();
    }

    /// <summary>
    /// Virtual no-op, so an entry without an override ignores interaction.
    /// </summary>
    public virtual void Interact() { }
}
