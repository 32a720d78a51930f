/*
 * Opens and closes the boss rush HUD and switches it between the single boss and group selectors.
 * Open freezes the king, loads both selectors from BossRushManager and fades the panel in before
 * enabling input. Close undoes this, but hides the object and unfreezes the king only after its
 * fade ends. The _active flag gates Update, and it stays false during every fade, so no input
 * lands mid-transition.
 */
using System;
using DG.Tweening;
using Fungus;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Rewired;
using UnityEngine;

public class HUDBossRushController : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;

    [SerializeField] private HUDSingleBossCircularSelector singleCircularSelector;
    [SerializeField] private HUDGroupBossCircularSelector groupCircularSelector;
        
    [SerializeField] private BoxCollider2D operatedZoneCollider;

    [SerializeField] private Animator hudAnimator;
    private static readonly int Status = Animator.StringToHash("status");

    [BoxGroup("Feedbacks"), SerializeField] private MMFeedbacks openFeedbacks;
    [BoxGroup("Feedbacks"), SerializeField] private MMFeedbacks closeFeedbacks;
    [BoxGroup("Feedbacks"), SerializeField] private MMFeedbacks changeModeFeedbacks;
    
    private bool _active;

    private BossRushMode _mode = BossRushMode.Single;

    private Player _player;

    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);

        
        // For these stages of Quest40 the zone starts disabled.
        switch (PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest40))
        {
            case 2:
            case 4:
            case 6:
            case 8:
                
                operatedZoneCollider.enabled = false;
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!_active)
            return;
        
        if (_player.GetButtonDown(100))
        {
            changeModeFeedbacks.Play(true);
            // A switch fades the old selector out over 0.5 s, then fades the new one in over 0.5
            // s, and only then re-enables input and activates it. Switching therefore takes about
            // a second, during which no input is read.
            switch (_mode)
            {
                case BossRushMode.Single:
                    _mode = BossRushMode.Group;
                    
                    _active = false;
                    singleCircularSelector.Deactivate();

                    singleCircularSelector.CanvasGroup.DOFade(0.0f, 0.5f).OnComplete(
                        (() =>
                        {
                            groupCircularSelector.CanvasGroup.DOFade(1, 0.5f)
                                .OnComplete(() =>
                                {
                                    _active = true;
                                    groupCircularSelector.Activate();
                                });
                        }));
                    break;
                case BossRushMode.Group:
                    _mode = BossRushMode.Single;
                    
                    _active = false;
                    groupCircularSelector.Deactivate();

                    groupCircularSelector.CanvasGroup.DOFade(0.0f, 0.5f).OnComplete(
                        () =>
                        {
                            singleCircularSelector.CanvasGroup.DOFade(1, 0.5f).OnComplete(() =>
                            {
                                _active = true;
                                singleCircularSelector.Activate();
                            });
                        });
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        
        // Because of the _active guard above, closing is ignored while any fade is running.
        if (_player.GetButtonDown(17))
            Close();
    }

    [Button]
    public void Open()
    {
        FreezeKingScript.FreezeKingStatic();
        
        hudAnimator.SetInteger(Status, 1);
        
        // Stays disabled while the panel is open; Close enables it again.
        operatedZoneCollider.enabled = false;
        // Starts fully transparent and becomes visible through the fade below.
        canvasGroup.alpha = 0.0f;
        gameObject.SetActive(true);
        
        singleCircularSelector.Load(BossRushManager.Instance.SingleBossConfigs);
        groupCircularSelector.Load(BossRushManager.Instance.GroupBossConfigs);

        // The single boss selector is shown first; the group selector waits hidden.
        groupCircularSelector.CanvasGroup.alpha = 0;
        singleCircularSelector.CanvasGroup.alpha = 1;

        // Input and the single selector are enabled only once the 0.5 s fade ends, and _mode is
        // reset to Single at that point.
        canvasGroup.DOFade(1, 0.5f).OnComplete((() =>
        {
            _active = true;
            
            singleCircularSelector.Activate();
            
            _mode = BossRushMode.Single;
        }));

        openFeedbacks.Play(true);
    }
    
    [Button]
    public void Close()
    {
        _active = false;

        operatedZoneCollider.enabled = true;

        singleCircularSelector.Deactivate();
        groupCircularSelector.Deactivate();
        
        hudAnimator.SetInteger(Status, 0);
        
        // The king stays frozen until the fade-out has finished.
        canvasGroup.DOFade(0.0f, 0.5f).OnComplete((() =>
        {
            gameObject.SetActive(false);
            
            FreezeKingScript.UnFreezeKingStatic();
        }));
        
        closeFeedbacks.Play(true);
        // Stops the open feedbacks in case they are still playing.
        openFeedbacks.Stop(true);
    }
}
