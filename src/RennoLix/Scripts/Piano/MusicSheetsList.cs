/*
 * A list UI that collects its MusicSheetsListItem entries from listContent's children at start and
 * plays a scroll feedback on each selection change.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class MusicSheetsList : ListUI<MusicSheetsListItem>
{
    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks scrollFeedbacks;

    protected override void Awake()
    {
        _player = Rewired.ReInput.players.GetPlayer(0);
    }

    protected override void Start()
    {
        base.Start();
        // Items are gathered after base.Start has run.
        _items.AddRange(listContent.GetComponentsInChildren<MusicSheetsListItem>());
    }

    public override void SetSelected(int index)
    {
        base.SetSelected(index);
        // An unassigned scrollFeedbacks only skips the feedback.
        scrollFeedbacks?.PlayFeedbacks();
    }
}
