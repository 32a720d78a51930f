/*
 * Each frame copies the bow controller's arrow state onto three arrow animators. All of them get
 * the same arrow number, and each is visible only while the king is outside the dark and its
 * matching cooldown entry is at least 1.
 */
using UnityEngine;

public class KingMinionArrows : MonoBehaviour
{
    private static readonly int Visible = Animator.StringToHash("visible");
    private static readonly int Arrow = Animator.StringToHash("arrow");

    [SerializeField] private Animator[] arrowsAnimators;
    private BowController _bowController;

    void Start()
    {
        _bowController = KingVariables._bowController;
    }

    void Update()
    {
        var arrowIndexPlaying = _bowController.SelectedArrowIndex;

        // Blood arrow takes priority over all others, then dark arrow for index 0, then ghost
        // arrow for index 1; otherwise the selected index is used, so index 1 with GhostArrow
        // acquired shows 4.
        if (_bowController.BloodArrow || _bowController._gettingBloodArrow)
        {
            arrowIndexPlaying = 2;
        }
        else if (_bowController.SelectedArrowIndex == 0 && _bowController.CanUseDarkArrow)
        {
            arrowIndexPlaying = 3;
        }
        else if (_bowController.SelectedArrowIndex == 1 && KingPerks.Perks[KingPerks.PerkId.GhostArrow].Acquired)
        {
            arrowIndexPlaying = 4;
        }

        if (_bowController.CoolDowns.Length > 0)
        {
            var visible = !_bowController.InsideDark && _bowController.CoolDowns[0] >= 1;
            arrowsAnimators[0].SetBool(Visible, visible);
            arrowsAnimators[0].SetInteger(Arrow, arrowIndexPlaying);
        }
        else
            arrowsAnimators[0].SetBool(Visible, false);

        // An animator with no matching cooldown entry is hidden, so with two cooldowns the third
        // animator is hidden; arrowsAnimators needs at least three entries.
        if (_bowController.CoolDowns.Length > 1)
        {
            var visible = !_bowController.InsideDark && _bowController.CoolDowns[1] >= 1;
            arrowsAnimators[1].SetBool(Visible, visible);
            arrowsAnimators[1].SetInteger(Arrow, arrowIndexPlaying);
        }
        else
            arrowsAnimators[1].SetBool(Visible, false);

        if (_bowController.CoolDowns.Length > 2)
        {
            var visible = !_bowController.InsideDark && _bowController.CoolDowns[2] >= 1;
            arrowsAnimators[2].SetBool(Visible, visible);
            arrowsAnimators[2].SetInteger(Arrow, arrowIndexPlaying);
        }
        else
            arrowsAnimators[2].SetBool(Visible, false);
    }
}
