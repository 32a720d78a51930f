/*
 * A music sheet entry whose availability and played state come from save data keyed by id.
 * Improvise items are always both. OnEnable sets that state and the localized name, then pushes
 * both flags to the animator. Success records the first successful play and starts the sheet's
 * clip, and StopSong stops the feedback and the clip again.
 */
using Fungus;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class MusicSheetsListItem : ListItemUI
{
    public bool ImproviseItem => improviseItem;

    public PianoController.MusicSheetNotes MusicSheet => musicSheet;
    
    public bool AvailableItem => _availableItem;
    public float ClipDuration => _clipDuration;

    public string Id => id;

    [SerializeField]
    private string id;
    
    [SerializeField]
    private bool improviseItem;

    [SerializeField]
    [HideIf(nameof(improviseItem))]
    private PianoController.MusicSheetNotes musicSheet;

    [SerializeField]
    private TMPro.TMP_Text nameText;

    [SerializeField]
    [HideIf(nameof(improviseItem))]
    private MMFeedbacks successPlayFeedbacks;
    
    [SerializeField]
    [HideIf(nameof(improviseItem))]
    private AudioClip musicClip;
    
    [SerializeField]
    [HideIf(nameof(improviseItem))]
    [Range(0f, 1f)]
    private float volume;

    private bool _availableItem;
    private bool _played;
    private float _clipDuration;
    private int _musicClipId;
    
    private static readonly int AnimatorAvailable = Animator.StringToHash("Available");
    private static readonly int AnimatorPlayed = Animator.StringToHash("Played");

    private void OnEnable()
    {
        if(improviseItem)
        {
            //Improvise music sheets are always available and played
            _availableItem = true;
            _played = true;
            // The name key is built from the id. For example, id "A" reads "MusicSheet.A.Name".
            nameText.text = Fungus.Localization.GetLocalizedString("MusicSheet." + id + ".Name");
        }
        else
        {
            //Check by player data if user has this song
            _availableItem = ESAsync.KeyExists(id);
            _played = ESAsync.Load(id, false);
            // Unavailable sheets show the shared "MusicSheet.UnKnow" text instead of their own
            // name.
            nameText.text = Fungus.Localization.GetLocalizedString(_availableItem ? "MusicSheet." + id + ".Name" : "MusicSheet.UnKnow");
        }

        UpdateAnimator();
    }

    protected override void UpdateAnimator()
    {
        base.UpdateAnimator();

        _animator.SetBool(AnimatorAvailable, _availableItem);
        _animator.SetBool(AnimatorPlayed, _played);
    }

    public void Success()
    {
        // Success does nothing for a sheet the player does not have.
        if (!_availableItem)
        {
            return;
        }

        // The first success saves true under id. That keeps the key present, so on later enables
        // the item stays available and also counts as played.
        if (!_played)
        {
            _played = true;
            _availableItem = true;
            ESAsync.Save(id, true);
            successPlayFeedbacks?.PlayFeedbacks();
        }

        if (musicClip)
        {
            // ClipDuration only changes when a clip is assigned and otherwise keeps its last
            // value, which is 0 before any play.
            _clipDuration = musicClip.length;
            // The returned id is kept so that StopSong can stop this particular clip.
            _musicClipId = AudioManager.Instance.PlayClip(AudioManager.AudioType.Music, musicClip, false, true, true, true, true, volume);
        }
    }
    
    public void StopSong()
    {
        successPlayFeedbacks?.StopFeedbacks();
        
        if (musicClip)
        {
            // Uses the id stored by the last Success call, which is 0 if Success never played a
            // clip.
            AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Music, _musicClipId, 0.5f);
        }
    }
}
