/*
 * Drives the healing HUD from the king's CharacterHealing component, which Start must find before
 * Update does anything. Every frame, a blood image slides toward a height that matches the healing
 * resource fill, and the gem animator follows the fill and the broken state. Three coroutines, one
 * per vessel index, move each loads animator through broken, recovering and filled states. Heart
 * piece pickups show a separate animator for six seconds.
 */
using System.Linq;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class HealingAbilityHUD : MonoBehaviour
{
    [SerializeField] private RectTransform bloodImage;

    [SerializeField] private Animator[] loadsImages;

    [SerializeField] [MinMaxSlider(-20f, 20f)]
    private Vector2 bloodPositionRange;

    [SerializeField] private float bloodSpeed;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks bloodGemFullFeedbacks;
    [SerializeField] private MMFeedbacks fallBloodFeedbacks;

    /// <summary>
    /// One flag per vessel animator. MoveBlood plays the full-gem feedbacks only while every flag
    /// for the current load count is false.
    /// </summary>
    private bool[] _feedbacksCanPlay;
    
    private Animator _bloodGemAnimator;

    /// <summary>
    /// The vessel animators read this integer: 3 while loads are broken, 0 just after recovery,
    /// then 1 or 2 depending on whether the vessel is filled.
    /// </summary>
    private static readonly int TearsAnimatorStatus = Animator.StringToHash("status");

    [SerializeField] private Animator heartPiecesAnimator;
    public GameObject heartPieceProgress1;
    public GameObject heartPieceProgress2;
    public GameObject heartPieceProgress3;

    private static readonly int BloodGemAnimatorStatus = Animator.StringToHash("status");
    private static readonly int BloodGemAnimatorShatter = Animator.StringToHash("Shatter");
    private static readonly int BloodGemAnimatorRecover = Animator.StringToHash("Recover");

    private static readonly int HeartPiecesAnimatorPiece1 = Animator.StringToHash("Piece1");
    private static readonly int HeartPiecesAnimatorPiece2 = Animator.StringToHash("Piece2");
    private static readonly int HeartPiecesAnimatorPiece3 = Animator.StringToHash("Piece3");

    private CharacterHealing _characterHealing;
    private bool _gemFeedbacksCanPlay;

    void Start()
    {
        // The first Animator found on this object or its children becomes the gem animator.
        _bloodGemAnimator = GetComponentInChildren<Animator>();
        _characterHealing = KingVariables._theKing.GetComponent<CharacterHealing>();
        _feedbacksCanPlay = new bool[loadsImages.Length];
        // Indices 0 to 2 start no matter how long loadsImages is, so the array needs an entry for
        // every index below MaxHealingLoads.
        StartCoroutine(VesselCoroutine(0));
        StartCoroutine(VesselCoroutine(1));
        StartCoroutine(VesselCoroutine(2));
    }

    private void Update()
    {
        if(!bloodImage || loadsImages == null || loadsImages.Length == 0 || !_characterHealing) return;
        
        MoveBlood();
    }

    private void MoveBlood()
    {
        // Lerp clamps the fill to 0..1. For example, a fill of 0.5 with a range of -20 to 20
        // targets y 0, and any overfill stays at 20.
        var fillAmount = _characterHealing.CurrentHealingResource / _characterHealing.MaxHealingResource;
        var yPos = Mathf.Lerp(bloodPositionRange.x, bloodPositionRange.y, fillAmount);

        var pos = bloodImage.localPosition;
        // Caps the movement per frame: with bloodSpeed 30 at 60 fps, the image moves at most 0.5
        // units a frame.
        pos.y = Mathf.MoveTowards(pos.y, yPos, bloodSpeed * Time.deltaTime);
        bloodImage.localPosition = pos;

        if (_characterHealing.BrokenLoads)
        {
            _bloodGemAnimator?.SetInteger(BloodGemAnimatorStatus, -1);
            _bloodGemAnimator?.SetTrigger(BloodGemAnimatorShatter);
        }
        else
        {
            // Status -1 is overwritten just below in the same frame, so Recover fires once per
            // recovery.
            if (_bloodGemAnimator?.GetInteger(BloodGemAnimatorStatus) == -1)
            {
                _bloodGemAnimator?.SetTrigger(BloodGemAnimatorRecover);
            }
            
            _bloodGemAnimator?.SetInteger(BloodGemAnimatorStatus, fillAmount >= 1 ? 1 : 0);
            
            if (bloodGemFullFeedbacks && fillAmount >= 1)
            {
                // If any flag among the first MaxHealingLoads vessels is set, the gem is only
                // re-armed. Otherwise the feedbacks play once and wait until the fill drops below
                // full to re-arm.
                if (!_feedbacksCanPlay.Take(_characterHealing.MaxHealingLoads).All((fbCanPlay) => !fbCanPlay))
                {
                    _gemFeedbacksCanPlay = true;
                }
                else if (_gemFeedbacksCanPlay)
                {
                    bloodGemFullFeedbacks.PlayFeedbacks();
                    _gemFeedbacksCanPlay = false;
                }
            }
            else
            {
                _gemFeedbacksCanPlay = true;
            }
        }
    }

    private System.Collections.IEnumerator VesselCoroutine(int index)
    {
        yield return null;

        yield return new WaitUntil(() => index < _characterHealing.MaxHealingLoads);
        
        while (true)
        {
            if (_characterHealing.BrokenLoads)
            {
                loadsImages[index].SetInteger(TearsAnimatorStatus, 3);

                yield return new WaitUntil(() => !_characterHealing.BrokenLoads);
                
                loadsImages[index].SetInteger(TearsAnimatorStatus, 0);
                // After recovery, the vessel holds status 0 for two seconds of scaled time before
                // the per-frame filled check takes over.
                yield return new WaitForSeconds(2);
            }
            else
            {
                loadsImages[index].SetInteger(TearsAnimatorStatus, 1);
                yield return new WaitForSeconds(.5f);
            }

            while (!_characterHealing.BrokenLoads)
            {
                loadsImages[index].SetInteger(TearsAnimatorStatus, index < _characterHealing.CurrentHealingLoads ? 2 : 1);
                yield return null;
            }
        }
    }

    public void AddHeartPiece(int currentPieces)
    {
        // Each call starts its own six-second timer, so when calls overlap, the earliest timer
        // hides the animator object.
        StartCoroutine(AnimHeartFragments());

        // A count of 0 maps to Piece3. Any other count outside 0 to 2 only shows the animator.
        switch (currentPieces)
        {
            case 0:
                heartPiecesAnimator.SetTrigger(HeartPiecesAnimatorPiece3);
                break;
            case 1:
                heartPiecesAnimator.SetTrigger(HeartPiecesAnimatorPiece1);
                break;
            case 2:
                heartPiecesAnimator.SetTrigger(HeartPiecesAnimatorPiece2);
                break;
        }
    }

    System.Collections.IEnumerator AnimHeartFragments()
    {
        heartPiecesAnimator.gameObject.SetActive(true);
        
        yield return new WaitForSeconds(6f);
        
        heartPiecesAnimator.gameObject.SetActive(false);
    }

    public void FallBlood() { fallBloodFeedbacks?.PlayFeedbacks(); }
}
