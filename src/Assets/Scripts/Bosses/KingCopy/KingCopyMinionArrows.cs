/*
 * Hides and re-shows arrow indicators through an animator bool. Shot hides one arrow and shows it
 * again after 3 seconds, and Reload reveals three arrows in order, one cooldown apart.
 */
using DG.Tweening;
using UnityEngine;

public class KingCopyMinionArrows : MonoBehaviour
{
    [SerializeField]
    private float cooldown = 1f;

    [SerializeField]
    private Animator[] arrowsAnimators;

    private static readonly int Visible = Animator.StringToHash("visible");
    private static readonly int Arrow = Animator.StringToHash("arrow");

    private void Start()
    {
    }

    public void Shot(int index)
    {
        // Indices at or beyond the array length are ignored.
        if (index >= arrowsAnimators.Length)
            return;
        arrowsAnimators[index].SetBool(Visible, false);
        // The false flag makes the delay follow Time.timeScale.
        DOVirtual.DelayedCall(3, () =>
        {
            arrowsAnimators[index].SetBool(Visible, true);
        }, false);
    }

    public void Reload()
    {
        // Appended delayed calls run back to back, so with a cooldown of 1 the arrows reappear at
        // 1, 2 and 3 s.
        var sequence = DOTween.Sequence();
        sequence.Append(
            DOVirtual.DelayedCall(cooldown, () =>
            {
                arrowsAnimators[0].SetBool(Visible, true);
            }, false)
        );
        sequence.Append(
            DOVirtual.DelayedCall(cooldown, () =>
            {
                arrowsAnimators[1].SetBool(Visible, true);
            }, false)
        );
        sequence.Append(
            DOVirtual.DelayedCall(cooldown, () =>
            {
                arrowsAnimators[2].SetBool(Visible, true);
            }, false)
        );
    }
}
