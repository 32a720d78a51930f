/*
 * Drives the boss-fight HUD: a healing gauge whose resource turns into a limited number of healing
 * loads, a row of boss heart icons, and three arrow cooldown slots. The healing properties hold
 * the gauge state. Each frame Update moves the blood image toward the fill level and sets every
 * tear animator to locked, empty or filled, playing a feedback once per change. ShowHealthBar
 * fills hearts from the boss controller's health and then starts per-slot vessel loops, and
 * HideHUD empties the hearts in reverse and switches the parent off. The arrow methods animate
 * background fills with DOTween, using animators cached in Start.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class KingCopyBossHUD : MonoBehaviour
{
    /// <summary>
    /// Every animator hash here names the same "status" parameter; the separate fields only label
    /// which animator it is sent to.
    /// </summary>
    private static readonly int HudAnimatorStatus = Animator.StringToHash("status");
    private static readonly int TearsAnimatorStatus = Animator.StringToHash("status");

    private static readonly int BloodGemAnimatorStatus = Animator.StringToHash("status");
    
    private static readonly int HeartAnimatorHeart = Animator.StringToHash("heart");
    private static readonly int HeartAnimatorLast = Animator.StringToHash("last");
    private static readonly int HeartAnimatorBoss = Animator.StringToHash("startboss");
    private static readonly int HeartAnimatorLock = Animator.StringToHash("Lock");
    
    private static readonly int ArrowAnimatorStatus = Animator.StringToHash("status");

    public float MaxHealingResource
    {
        get => maxHealingResource;
        // Negative values are stored as zero.
        set => maxHealingResource = Mathf.Max(value, 0);
    }

    public int MaxHealingLoads
    {
        get => maxHealingLoads;
        set => maxHealingLoads = Mathf.Max(value, 0);
    }

    /// <summary>
    /// Setting the value turns whole gauges into loads while load slots remain free. With max
    /// resource 10, max loads 3 and 1 load, setting 25 gains min(2, 2) = 2 loads and leaves min(25
    /// - 20, 10) = 5. With all loads already full, the same 25 is just capped at 10.
    /// </summary>
    public float CurrentHealingResource
    {
        get => _currentHealingResource;
        set
        {
            _currentHealingResource = value;
            if (_currentHealingLoads < maxHealingLoads && _currentHealingResource >= maxHealingResource)
            {
                // The int cast truncates to whole gauges, and the gain is limited to the free load
                // slots.
                var gainedLoads = Mathf.Min((int) (_currentHealingResource / maxHealingResource), MaxHealingLoads - CurrentHealingLoads);
                CurrentHealingLoads += gainedLoads;
                _currentHealingResource = Mathf.Min(_currentHealingResource - gainedLoads * maxHealingResource, MaxHealingResource);
            }
            else
            {
                // No conversion is possible, so the gauge never holds more than one full gauge.
                _currentHealingResource = Mathf.Min(_currentHealingResource, maxHealingResource);
            }
        } 
    }

    public int CurrentHealingLoads
    {
        get => _currentHealingLoads;
        // Loads stay within 0 to maxHealingLoads.
        set => _currentHealingLoads = Mathf.Clamp(value, 0, maxHealingLoads);
    }

    private void OnEnable()
    {
        InitHealthBar();
    }

    private void Start()
    {
        // The blood-gem animator is the first Animator found on this object or its children.
        _bloodGemAnimator = GetComponentInChildren<Animator>();
        // One arming flag per tear slot, sized to match loadsImages.
        _feedbacksCanPlay = new bool[loadsImages.Length];
        _cd1Animator = cd1Image.GetComponent<Animator>();
        _cd2Animator = cd2Image.GetComponent<Animator>();
        _cd3Animator = cd3Image.GetComponent<Animator>();
    }
    
    private void Update()
    {
        // Blood and tears update only when the gauge image and at least one tear slot are
        // assigned.
        if (bloodImage && loadsImages != null && loadsImages.Length > 0)
        {
            MoveBlood();
            Tears();
        }
    }

    private void MoveBlood()
    {
        // Fill fraction of the gauge: with resource 5 of 10, the target height is halfway between
        // the two ends of bloodPositionRange.
        var bloodAmount = CurrentHealingResource / MaxHealingResource;
        var positionAmount = Mathf.Lerp(bloodPositionRange.x, bloodPositionRange.y, bloodAmount);
        var bloodPosition = bloodImage.localPosition;
        // The image moves toward the target at bloodSpeed units per second instead of jumping to
        // it.
        bloodPosition.y = Mathf.MoveTowards(
            bloodPosition.y, 
            positionAmount,
            bloodSpeed * Time.deltaTime);
        bloodImage.localPosition = bloodPosition;

        // Gem status is 1 only when the gauge is full.
        _bloodGemAnimator?.SetInteger(BloodGemAnimatorStatus, bloodAmount < 1 ? 0 : 1);
        // The full-gem feedback plays once when the gauge is full and no unlocked load slot is
        // still armed, meaning all of them are filled. It re-arms as soon as either condition
        // stops holding.
        if (bloodGemFullFeedbacks && bloodAmount >= 1 && _feedbacksCanPlay.Take(MaxHealingLoads).All(fbCanPlay => !fbCanPlay))
        {
            if (_gemFeedbacksCanPlay)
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

    private void Tears()
    {
        // Slot states are 0 for slots beyond MaxHealingLoads, 1 for unlocked but empty, and 2 for
        // filled. Each slot plays the feedback once when it becomes filled and is re-armed while
        // it is empty or locked.
        for (var i = 0; i < loadsImages.Length; i++)
        {
            if (i < MaxHealingLoads)
            {
                if (i < CurrentHealingLoads)
                {
                    loadsImages[i].SetInteger(TearsAnimatorStatus, 2);
                    if (bloodGemFullFeedbacks && _feedbacksCanPlay[i])
                    {
                        bloodGemFullFeedbacks.PlayFeedbacks();
                        _feedbacksCanPlay[i] = false;
                    }
                }
                else
                {
                    loadsImages[i].SetInteger(TearsAnimatorStatus, 1);
                    _feedbacksCanPlay[i] = true;
                }
            }
            else
            {
                loadsImages[i].SetInteger(TearsAnimatorStatus, 0);
                _feedbacksCanPlay[i] = true;
            }
        }
    }

    /// <summary>
    /// Per-slot loop: it waits one frame, then waits until the slot is unlocked, and shows the slot
    /// empty for half a second. From then on it writes the filled or empty state every frame.
    /// </summary>
    private IEnumerator VesselCoroutine(int index)
    {
        yield return null;
        yield return new WaitUntil(() => index < MaxHealingLoads);
        loadsImages[index].SetInteger(TearsAnimatorStatus, 1);
        yield return new WaitForSeconds(0.5f);
        while (true)
        {
            loadsImages[index].SetInteger(TearsAnimatorStatus, index < CurrentHealingLoads ? 2 : 1);
            yield return null;
        }
    }

    /// <summary>
    /// Spends one full gauge's worth of resource when the gauge holds it, otherwise one stored
    /// load. With max 10 and 10 stored, the gauge drops to 0 and the loads stay unchanged.
    /// </summary>
    public void Heal()
    {
        if (_currentHealingResource >= maxHealingResource)
        {
            _currentHealingResource -= maxHealingResource;
        }
        else
        {
            _currentHealingLoads--;
        }
    }

    private void InitHealthBar()
    {
        // Sends the start-of-boss trigger to every heart each time the component is enabled.
        foreach (var heart in hearts)
        {
            heart.SetTrigger(HeartAnimatorBoss);
        }
    }

    public void ShowHealthBar()
    {
        StartCoroutine(ShowHealthBarCoroutine());
    }

    private IEnumerator ShowHealthBarCoroutine()
    {
        // Counts the hearts to show filled, rounding a partial heart up: health 25 with a
        // HealthPerHeart of 10 gives 3.
        var initialHearts = Mathf.CeilToInt((float) bossController.Health.CurrentHealth / KingCopyBossController.HealthPerHeart);
        for (var i = 0; i < hearts.Length; i++)
        {
            // Each heart is reset to state 0, then a frame later set to 1 if it falls within the
            // count, with a 0.03 s stagger between hearts.
            hearts[i].SetInteger(HeartAnimatorHeart, 0);
            yield return null;
            if (i < initialHearts)
                hearts[i].SetInteger(HeartAnimatorHeart, 1);
            yield return new WaitForSeconds(0.03f);
        }
        // Vessel loops run for the first three tear slots only.
        StartCoroutine(VesselCoroutine(0));
        StartCoroutine(VesselCoroutine(1));
        StartCoroutine(VesselCoroutine(2));
    }

    public void HideHUD()
    {
        StartCoroutine(HideHUDCoroutine());
    }
    
    private IEnumerator HideHUDCoroutine()
    {
        // Hearts empty from last to first before the HUD animator plays its hide state. After 1.5
        // s the parent object is deactivated.
        for (var i = hearts.Length - 1; i >= 0; i--)
        {
            hearts[i].SetInteger(HeartAnimatorHeart, -1);
            hearts[i].SetTrigger(HeartAnimatorLock);
            yield return new WaitForSeconds(0.03f);
        }
        hudAnimator.SetInteger(HudAnimatorStatus, 1);
        yield return new WaitForSeconds(1.5f);
        transform.parent.gameObject.SetActive(false);
    }

    public void LoseHeart()
    {
        // Integer division counts the whole hearts left in the current health, which is also the
        // index of the heart to mark lost. With 10 per heart and health 20, hearts[2] gets state
        // 2. When one heart is left, the first heart is flagged as the last.
        var currentHeartBars = bossController.Health.CurrentHealth / KingCopyBossController.HealthPerHeart;
        hearts[currentHeartBars].SetInteger(HeartAnimatorHeart, 2);
        if (currentHeartBars == 1)
        {
            hearts[0].SetBool(HeartAnimatorLast, true);
        }
    }

    public void GainHeart()
    {
        // Index of the highest whole heart in the current health: health 20 with 10 per heart
        // refills hearts[1]. It then clears the last-heart flag on hearts[0], since two hearts are
        // now present.
        var currentHeartBars = bossController.Health.CurrentHealth / KingCopyBossController.HealthPerHeart - 1;
        hearts[currentHeartBars].SetInteger(HeartAnimatorHeart, 1);
        if (currentHeartBars == 1)
        {
            hearts[0].SetBool(HeartAnimatorLast, false);
        }
    }

    public void ShowArrows()
    {
        StartCoroutine(ShowArrowsCoroutine());
    }
    
    private IEnumerator ShowArrowsCoroutine()
    {
        // Slots are revealed one after another, 0.1 s apart. For each, the background is set to
        // the idle color, the slot object is activated and its animator is set to ready (2).
        cd1BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
        cd1Image.transform.parent.gameObject.SetActive(true);
        _cd1Animator.SetInteger(ArrowAnimatorStatus, 2);
        yield return new WaitForSeconds(0.1f);
        cd2BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
        cd2Image.transform.parent.gameObject.SetActive(true);
        _cd2Animator.SetInteger(ArrowAnimatorStatus, 2);
        yield return new WaitForSeconds(0.1f);
        cd3BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
        cd3Image.transform.parent.gameObject.SetActive(true);
        _cd3Animator.SetInteger(ArrowAnimatorStatus, 2);
    }
    
    public void ReloadArrows()
    {
        StartCoroutine(ReloadArrowsCoroutine());
    }
    
    private IEnumerator ReloadArrowsCoroutine()
    {
        // Each slot's background fills to 1 over one second in magenta, then returns to the idle
        // color and the ready state. The slots refill strictly in order, since each one waits for
        // its tween to finish.
        var t = cd1BackgroundImage.DOFillAmount(1, 1);
        cd1BackgroundImage.color = Color.magenta;
        yield return t.WaitForCompletion();
        cd1BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
        _cd1Animator.SetInteger(ArrowAnimatorStatus, 2);
        t = cd2BackgroundImage.DOFillAmount(1, 1);
        cd2BackgroundImage.color = Color.magenta;
        yield return t.WaitForCompletion();
        cd2BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
        _cd2Animator.SetInteger(ArrowAnimatorStatus, 2);
        t = cd3BackgroundImage.DOFillAmount(1, 1);
        cd3BackgroundImage.color = Color.magenta;
        yield return t.WaitForCompletion();
        cd3BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
        _cd3Animator.SetInteger(ArrowAnimatorStatus, 2);
    }

    public void UseArrow(int index)
    {
        // Spending an arrow sets the slot to status -1 and empties its background. After a 1.5 s
        // delay the background refills linearly over 1.5 s and the slot turns ready again. Indices
        // other than 0, 1 and 2 do nothing.
        switch (index)
        {
            case 0:
                _cd1Animator.SetInteger(ArrowAnimatorStatus, -1);
                cd1BackgroundImage.color = Color.magenta;
                cd1BackgroundImage.fillAmount = 0;
                cd1BackgroundImage.DOFillAmount(1, 1.5f).SetDelay(1.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    cd1BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
                    _cd1Animator.SetInteger(ArrowAnimatorStatus, 2);
                });
                break;
            case 1:
                _cd2Animator.SetInteger(ArrowAnimatorStatus, -1);
                cd2BackgroundImage.color = Color.magenta;
                cd2BackgroundImage.fillAmount = 0;
                cd2BackgroundImage.DOFillAmount(1, 1.5f).SetDelay(1.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    cd2BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
                    _cd2Animator.SetInteger(ArrowAnimatorStatus, 2);
                });
                break;
            case 2:
                _cd3Animator.SetInteger(ArrowAnimatorStatus, -1);
                cd3BackgroundImage.color = Color.magenta;
                cd3BackgroundImage.fillAmount = 0;
                cd3BackgroundImage.DOFillAmount(1, 1.5f).SetDelay(1.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    cd3BackgroundImage.color = new Color(0.311f, 0f, 0.311f);
                    _cd3Animator.SetInteger(ArrowAnimatorStatus, 2);
                });
                break;
        }
    }

    #region Fields

    /// <summary>
    /// Resource needed to make one healing load; it is also the cap of the gauge.
    /// </summary>
    [SerializeField] 
    private float maxHealingResource;

    /// <summary>
    /// Number of unlocked load slots; tear animators past this count show as locked.
    /// </summary>
    [SerializeField]
    private int maxHealingLoads;

    [SerializeField]
    private RectTransform bloodImage;
    
    /// <summary>
    /// Local y positions of the blood image for an empty gauge (x) and a full one (y).
    /// </summary>
    [SerializeField, MinMaxSlider(-5, 5)]
    private Vector2 bloodPositionRange;
    
    [SerializeField]
    private float bloodSpeed;

    /// <summary>
    /// One animator per healing load slot.
    /// </summary>
    [SerializeField]
    private Animator[] loadsImages;

    [Header("References")]
    [SerializeField]
    private KingCopyBossController bossController;
    
    [SerializeField]
    private Animator hudAnimator;
    
    [SerializeField]
    private Animator[] hearts;

    [SerializeField]
    private Image cd1BackgroundImage;
    
    [SerializeField]
    private GameObject cd1Image;
    
    [SerializeField]
    private Image cd2BackgroundImage;
    
    [SerializeField]
    private GameObject cd2Image;
    
    [SerializeField]
    private Image cd3BackgroundImage;
    
    [SerializeField]
    private GameObject cd3Image;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks bloodGemFullFeedbacks;

    #endregion

    #region Fields

    private Animator _bloodGemAnimator;

    /// <summary>
    /// Per-slot flag, true while a slot may still play its filled feedback.
    /// </summary>
    private bool[] _feedbacksCanPlay;

    /// <summary>
    /// True while the full-gem feedback is armed.
    /// </summary>
    private bool _gemFeedbacksCanPlay;

    /// <summary>
    /// Cached in Start from the arrow slot objects.
    /// </summary>
    private Animator _cd1Animator;
    private Animator _cd2Animator;
    private Animator _cd3Animator;

    private float _currentHealingResource;
    
    private int _currentHealingLoads;

    #endregion
}
