/*
 * Keeps the player's heart containers and current health in step, at 30 health points per heart,
 * and mirrors both onto a row of HUD heart animators. Start reads the saved heart count and health
 * through ESAsync and sizes the engine Health component. Update then runs checkHearts every frame,
 * which compares the full hearts in current health against the count the HUD last showed and plays
 * a gain, a loss or a new heart. Heart pieces set through CurrentHeartPieces roll over into a new
 * heart after a delay. SaveState, the piece setter and HealBossRush write values back under the
 * same keys that Start reads.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Scripts.Controller;
using Scripts.Controller.AchievementControllers;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Rewired;

public class HealthController : MonoBehaviour
{
    /// <summary>
    /// Heart count the HUD last reflected; checkHearts compares against it to detect gains and
    /// losses, and gainHearts and loseHearts move it forward.
    /// </summary>
    private int previousHearts;
    private int nextHearts;
    /// <summary>
    /// Health points per heart, so health 75 is two full hearts (75 / 30 = 2 with integer
    /// division).
    /// </summary>
    private const int FULL_HEART_VALUE = 30;
    private static readonly int LastHeart = Animator.StringToHash("LastHeart");
    private bool fullHp = true;
    /// <summary>
    /// Set by AddNewHeart and consumed on the next checkHearts frame, which calls NewHeart only
    /// while the owned count is below maxHearts.
    /// </summary>
    private bool newHeartBool;

    private GameObject lowHp;

    [Header("Hearts")]
    [SerializeField]
    [MaxAttribute(10)]
    private int maxHearts = 10;
    /// <summary>
    /// Taken from KingVariables in Start, which reads the first maxHearts entries, so the array
    /// needs at least that many.
    /// </summary>
    private GameObject[] hudHearts;
    private List<Animator> hudHeartsAnim;
    private Animator lastHeartAnim;
    
    [SerializeField]
    private int heartsPiecesNeeded;
    [SerializeField]
    private MMFeedbacks lastHeartFeedbacks;
    [SerializeField]
    private MMFeedbacks newHeartFeedbacks;
    private bool reloadInProgress;

    /// <summary>
    /// Heart containers the player owns, capped at maxHearts when loaded from the save.
    /// </summary>
    private int _currentHearts;
    /// <summary>
    /// Full hearts contained in current health, recomputed every frame in checkHearts.
    /// </summary>
    private int _currentHealthHearts;
    private int _currentHeartPieces;
    private int playerID = 0;
    private Player _player;
    private HealingAbilityHUD _healingAbilityHUD;
    private bool _checkingLowHp;

    protected Health health;
    public int HeartsPiecesNeeded {
        get
        {
            return heartsPiecesNeeded;
        }
    }

    /// <summary>
    /// Setting a value at or above heartsPiecesNeeded resets the count to 0 and starts
    /// NewHeartCoroutine; with 3 pieces needed, going from 2 to 3 stores 0 and grants a heart three
    /// seconds later. Every set also updates the healing HUD, saves the count and adds one to the
    /// lifetime total, so it should be set once per piece picked.
    /// </summary>
    public int CurrentHeartPieces
    {
        get {
            return _currentHeartPieces;
        }
        set
        {
            _currentHeartPieces = value;
            if (_currentHeartPieces >= heartsPiecesNeeded)
            {
                _currentHeartPieces = 0;
                StartCoroutine(NewHeartCoroutine());
            }

            _healingAbilityHUD.AddHeartPiece(_currentHeartPieces);
            ESAsync.Save("HealthController.CurrentHeartPieces", _currentHeartPieces);
            ESAsync.Save("TotalHeartPiecesPicked", ESAsync.Load("TotalHeartPiecesPicked",0) + 1);
        }
    }

    private void Awake()
    {
        // With no saved data, start with 4 hearts and 120 health, which is 4 × 30.
        if (!ESAsync.KeyExists("nHearts"))
        {
            ESAsync.Save("nHearts", 4);
            ESAsync.Save("currentHealth", 120);
        }

        _healingAbilityHUD = FindObjectOfType<HealingAbilityHUD>();
        
    }

    // Start is called before the first frame update
    void Start()
    {
        _player = ReInput.players.GetPlayer(playerID);
        hudHearts = KingVariables._hudHearts;
        lowHp = KingVariables._lowHp;
        health = KingVariables._health;

        // Must run before LoadHearts, because it reads the loadingDiferentScene flag that
        // LoadHearts clears; it also needs health from KingVariables, assigned just above.
        CheckStartHealth();
        
        // Seeds the comparison with the loaded container count, so if saved health is lower the
        // first checkHearts frame marks the empty hearts.
        previousHearts = _currentHearts;
        if (ESAsync.KeyExists("nHearts")) { _currentHearts = Mathf.Min(ESAsync.Load("nHearts", 0), maxHearts); }
        if (ESAsync.KeyExists("HealthController.CurrentHeartPieces")) { _currentHeartPieces = ESAsync.Load("HealthController.CurrentHeartPieces", 0); }
        
        hudHeartsAnim = new List<Animator>();
        // Index i of hudHeartsAnim matches HUD heart i.
        for (var i = 0; i < maxHearts; i++)
            hudHeartsAnim.Add(hudHearts[i].GetComponent<Animator>());
        
        //Deactivate unavailable hearts on HUD
        for (var i = maxHearts; i < hudHearts.Length; i++)
            hudHearts[i].SetActive(false);
        
        //Load the saved health
        LoadHearts(_currentHearts);
    }

    // Update is called once per frame
    void Update()
    {
        checkHearts();
 
    }

    /// <summary>
    /// InitialHealth and MaximumHealth come from maxHearts, so with 10 hearts both are 300 until
    /// LoadHearts narrows them to the owned count.
    /// </summary>
    public void CheckStartHealth()
    {
        if (ESAsync.KeyExists("nHearts")) { _currentHearts = Mathf.Min(ESAsync.Load("nHearts", 0), maxHearts); }
        health.InitialHealth = maxHearts * FULL_HEART_VALUE;
        health.MaximumHealth = maxHearts * FULL_HEART_VALUE;

        // Saved health is restored unless GameManager flags a scene change; then health is
        // refilled to the owned hearts and saved, e.g. 5 hearts give 150.
        if (ESAsync.KeyExists("currentHealth") && !PersistentSingleton<GameManager>.Instance.loadingDiferentScene)
        {
            health.CurrentHealth = ESAsync.Load("currentHealth", 0); ;
        }
        else
        {
            health.CurrentHealth = _currentHearts * FULL_HEART_VALUE;
            ESAsync.Save("currentHealth", health.CurrentHealth);
        }
    }

    /// <summary>
    /// Shows the low-health object only while exactly one heart container is owned and hides it
    /// otherwise; _checkingLowHp skips a call made while another is running.
    /// </summary>
    private IEnumerator LowHpCheck()
    {
        if (_checkingLowHp)
            yield break;

        _checkingLowHp = true;
        
        if (_currentHearts != 1)
        {
            lowHp.SetActive(false);
        }
        else
        {
            lowHp.SetActive(true);
        }

        _checkingLowHp = false;
    }

    private void checkHearts()
    {


        //Verifies if currentHealth has a value
        if (health == null) { return; }
        
        // Health 95 with maxHearts 10 gives 95 / 30 = 3 hearts; the cap keeps indices within the
        // HUD animators. The branches at the end are exclusive and in priority order: a pending
        // new heart, then a drop in health hearts, then a rise in owned hearts, otherwise nothing
        // happens this frame.
        _currentHealthHearts = Mathf.Min(health.CurrentHealth / FULL_HEART_VALUE, maxHearts);
        
        //If number of hearts changes...
        if(_currentHealthHearts != previousHearts)
        {
            // The last-heart warning is on only at exactly one full heart and is refreshed only on
            // frames where the count changes.
            if (_currentHealthHearts == 1)
            {
                lastHeartFeedbacks?.PlayFeedbacks();
                KingVariables._lastHeartAnim.SetBool(LastHeart, true);
            }
            else
            {
                lastHeartFeedbacks?.StopFeedbacks();
                KingVariables._lastHeartAnim.SetBool(LastHeart, false);
            }
        }
        
        //To make sure it shows 3 hearts when dying
        if (health.CurrentHealth == 0) { _currentHealthHearts = (health.CurrentHealth - 1) / FULL_HEART_VALUE; }
        
        //If the maximum heart's number is lower than the number of shards that can be collected,
        //It is necessary to do this
        if (_currentHearts < maxHearts && newHeartBool) { NewHeart(); }
        else if (_currentHealthHearts < previousHearts) { loseHearts(); }                           //If it loses hearts
        else if (_currentHearts > previousHearts) { gainHearts(); }                                 //If it gains hearts
        else { return; }                                                                            //To make sure when the hearts do not change, the method closes
    }

    //The following 2 methods activate and deactivate hearts according to player's currentHealth
    void gainHearts()
    {
        // Sets slots from the previous count up to the new one to state 1 and clears the last flag
        // on the first slot; going from 2 to 4 turns slots 2 and 3 on. previousHearts only moves
        // when the loop runs.
        for (int i = previousHearts; i < _currentHealthHearts; i++)
        {
            hudHeartsAnim[0].SetBool("last", false);
            hudHeartsAnim[0].SetInteger("heart", 1);
            hudHeartsAnim[i].SetInteger("heart", 1);
            previousHearts = _currentHealthHearts;
        }

    }

    void loseHearts()
    {
        // Marks slots from the health-heart count up to the owned count with state 2; 4 owned
        // hearts at 45 health (1 heart) mark slots 1 to 3, and the first slot gets the last flag,
        // switching to state 2 too when health is 0.
        for (int i = _currentHealthHearts; i < _currentHearts; i++)
        {
            if (_currentHealthHearts == 1)
            {
                hudHeartsAnim[0].SetBool("last", true);
                if (health.CurrentHealth == 0) { hudHeartsAnim[0].SetInteger("heart", 2); }
            }
            hudHeartsAnim[i].SetInteger("heart", 2);
            previousHearts = _currentHealthHearts;
        }
    }
    
    /// <summary>
    /// Only raises the request; the change itself happens in checkHearts on the next frame.
    /// </summary>
    public void AddNewHeart()
    {
        newHeartBool = true;
    }

    /// <summary>
    /// Enables the HUD slot at the current count, then grows the count and refills health to the
    /// new maximum: with 4 hearts, slot 4 appears and health becomes 150 of 150. It clears the
    /// request flag and saves.
    /// </summary>
    [Button]
    private void NewHeart()
    {
        newHeartFeedbacks?.PlayFeedbacks();
        
        hudHeartsAnim[_currentHearts].gameObject.SetActive(true);
        hudHeartsAnim[_currentHearts].SetInteger("heart", 0);
        _currentHearts++;
        health.MaximumHealth = _currentHearts * FULL_HEART_VALUE;
        health.CurrentHealth = _currentHearts * FULL_HEART_VALUE;
        newHeartBool = false;
        SaveState();
    }

    /// <summary>
    /// Same growth as NewHeart, but three seconds later, skipped at maxHearts, leaving newHeartBool
    /// untouched and reporting to the achievement controller.
    /// </summary>
    IEnumerator NewHeartCoroutine()
    {
        //Wait to shard feedback finish
        yield return new WaitForSeconds(3);
        
        if (_currentHearts >= maxHearts)
            yield break;
        
        newHeartFeedbacks?.PlayFeedbacks();
        
        hudHeartsAnim[_currentHearts].gameObject.SetActive(true);
        hudHeartsAnim[_currentHearts].SetInteger("heart", 0);
        _currentHearts++;
        health.MaximumHealth = _currentHearts * FULL_HEART_VALUE;
        health.CurrentHealth = _currentHearts * FULL_HEART_VALUE;
        // Sends three for each heart above the starting four, e.g. 6 hearts send 6.
        AchievementController.Achievements.CheckHeartPiecesAchievement((_currentHearts-4) * 3);
        SaveState();
    }

    //To restore all player's hearts
    public void FullHeal()
    {
        // Uses the saved count, or 4 with none, and sets initial, maximum and current health all
        // to that many full hearts; nothing is saved here.
        if (ESAsync.KeyExists("nHearts"))
        {
            _currentHearts = Mathf.Min(ESAsync.Load("nHearts", 0), maxHearts);
        }
        else
        {
            _currentHearts = 4;
        }
        health.InitialHealth = _currentHearts * FULL_HEART_VALUE;
        health.MaximumHealth = _currentHearts * FULL_HEART_VALUE;
        health.CurrentHealth = _currentHearts * FULL_HEART_VALUE;
    }

    public void HealBossRush(int numberOfHearts)
    {
        // Adds whole hearts to the full hearts in current health, capped at the maximum: health
        // 70, maximum 150 and 2 hearts give min(2 + 2, 5) = 4, so health becomes 120. A partial
        // heart is dropped before adding.
        _currentHearts = Mathf.Min(health.CurrentHealth / FULL_HEART_VALUE + numberOfHearts, health.MaximumHealth / FULL_HEART_VALUE);
        health.InitialHealth = _currentHearts * FULL_HEART_VALUE;
        health.CurrentHealth = _currentHearts * FULL_HEART_VALUE;
        
        //Add 1 potion
        SkillController skillController = KingVariables._skillController; 
        // A potion charge is added only below the maximum load, and the new load is saved.
        if(skillController.potionCurrentLoads < skillController.potionMaxLoads) {
            skillController.potionCurrentLoads++;
            ESAsync.Save("PotionCurrentLoads", skillController.potionCurrentLoads);
        }
        
        //Add 100 EXP
        var characterResources = KingVariables._characterHealing;
        // The healing resource gains 100 only when it can take shards, is not full and the saved
        // HaveLifeSteal flag is set.
        if(characterResources.CanPickShards && !characterResources.IsFull && ESAsync.Load("HaveLifeSteal", false)) 
            characterResources.CurrentHealingResource += 100;
        
        ESAsync.Save("currentHealth",  _currentHearts * FULL_HEART_VALUE);
    }

    //To restore a part of player's hearts when they picks th firefly
    public void GuardianAngelHeal()
    {
        // Health is set, not increased: Novice gives ceil(hearts / 1.5), so 5 hearts give 4 (120),
        // and Normal gives round(hearts / 3), so 5 give 2 (60). Other difficulties leave health
        // unchanged.
        if (PersistentSingleton<GameManager>.Instance._difficulty == Difficulty.Novice)
        {
            health.CurrentHealth = Mathf.CeilToInt(_currentHearts / 1.5f) * FULL_HEART_VALUE;
        }   
        
        if (PersistentSingleton<GameManager>.Instance._difficulty == Difficulty.Normal)
        {
            health.CurrentHealth = Mathf.RoundToInt(_currentHearts / 3f) * FULL_HEART_VALUE;
        }
    }

    //To set the currentHealth
    public void SetCurrentHealth(int i)
    {
        health.CurrentHealth = i;
    }

    //To load the saved health
    public void LoadHearts(int nHearts)
    {
        // Sets the owned count, capped at 10, and sizes initial and maximum health to it.
        _currentHearts = Mathf.Min(nHearts, 10);

        health.InitialHealth = _currentHearts * FULL_HEART_VALUE;
        health.MaximumHealth = _currentHearts * FULL_HEART_VALUE;

        // Restores saved health unless a scene change is flagged; then it clears the flag, so
        // later loads restore from the save again.
        if (ESAsync.KeyExists("currentHealth") && !PersistentSingleton<GameManager>.Instance.loadingDiferentScene)
        {
            health.CurrentHealth = ESAsync.Load("currentHealth", 0); ;
        }
        else
        {
            PersistentSingleton<GameManager>.Instance.loadingDiferentScene = false;
        }

        // Slots beyond the owned count get state -1 and stay hidden until NewHeart or
        // NewHeartCoroutine enables them.
        for (int i = _currentHearts; i < maxHearts; i++)
        {
            hudHeartsAnim[i].SetInteger("heart", -1);
            hudHeartsAnim[i].gameObject.SetActive(false);
        }
    }

    //To save the data
    public void SaveState()
    {
        // Writes the two keys that Start, CheckStartHealth and LoadHearts read back.
        ESAsync.Save("nHearts", _currentHearts);
        ESAsync.Save("currentHealth", health.CurrentHealth);
    }

    //To update the lastHeart HUD with the received value
    public void UpdateLastHealthFeedbacksStatus(bool playFeedbacks)
    {
        // Acts only while exactly one full heart is shown, using the count from the last
        // checkHearts frame.
        if (_currentHealthHearts == 1)
        {
            if (playFeedbacks) { lastHeartFeedbacks?.PlayFeedbacks(); }
            else { lastHeartFeedbacks?.StopFeedbacks(); }
        }
    }
}
