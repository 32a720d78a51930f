/*
 * Holds game-wide state in KingVariables and drives a laser sentinel with LaserCentinelController.
 * KingVariables is mostly static fields: cached references to the king's components and HUD
 * objects, perk counters, control flags and two matching scene tables. Nothing here assigns the
 * references, so they stay null until other code sets them. A few instance fields (dark matter,
 * teleport flags, position, stained glass) belong to each instance instead.
 * LaserCentinelController moves its MovingPlatform at patrol speed after a warm-up, and switches
 * to a timed alert mode whenever the player enters its trigger.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Scripts.Controller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Unity serialization skips static fields, so only the instance fields in the "Serialized Player
/// Variables" region are written with an instance.
/// </summary>
[System.Serializable]
public class KingVariables
{
    #region King Public Variables

    /// <summary>
    /// Static, so one value is shared by every scene and every KingVariables instance; it stays
    /// null until something assigns it.
    /// </summary>
    public static GameObject _theKing;
    public static MMFollowTarget _minion;

    // EquipmentVariables
    public static int _critRate = 0, _critDamage = 110;

    // KingCombatSystem
    public static int _moreCoinsPerks = 0;
    public static int _extraBulletTimePerks = 0, _extraImmuneTimePerks = 0, _basicAttackSpeedPerks = 0;
    public static float _totalBloodPerSecond = 0;
    public static bool _theVampireGemEquiped = false, _theLordVampireGemEquiped = false;

    // HealthController
    public static int _healSpeedPerks = 0;

    // KingLightBowController
    public static int _arrowCDPerks = 0;
    public static float _bloodCostTotalReduction = 0f;

    // LightArrowController
    public static int maxRedMarkers = 0;
    public static int maxYellowMarkers = 0;
    public static int maxGreenMarkers = 0;

    // HUD Usage
    public static GameObject DeathCounterGameObject;

    #endregion

    #region Cached Components Variables

    //Arrays
    public static GameObject[] _hudOrbs;
    public static GameObject _zeroOrbs, _lowHp;
    public static Slider _darkMatterSlider;
    public static GameObject[] _hudOrbsLink;
    public static GameObject[] _hudHearts, _hudHeartsLink, _hudShields;
    public static SkillController _skillController;
    public static BowController _bowController;
    
    // Player King cached components
    public static Animator _kingAnimator;
    public static CorgiController _corgiController;
    public static Character _Character;
    public static Rigidbody2D _rigidbody2D;
    public static BoxCollider2D _boxCollider2D;
    public static CharacterDash _characterDash;
    public static CharacterGravity _characterGravity;
    public static CharacterHorizontalMovement _characterHorizontalMovement;
    public static CharacterRun _characterRun;
    public static CharacterJump _characterJump;
    public static CharacterInventory _characterInventory;
    public static CharacterWallClinging _characterWallClinging;
    public static CharacterWalljump _characterWalljump;
    public static CharacterHealing _characterHealing;
    public static Health _health;
    public static HealthController _healthController;
    public static CharacterSoul _characterSoul;
    public static CharacterMoveCameraAround _characterMoveCameraAround;
    public static Transform _secretPosition;
    public static GameObject _firstFallObj;
    public static DarkMatterSpawner _darkMatterSpawner;
    public static CharacterMagnetItems _characterMagnetItems;
    public static MapUpdater _mapUpdater;
    public static ProgressHUD _progressHUD;
    public static Animator _lastHeartAnim;


    public static Animator _lostSoulAnim;

    #endregion

    #region Serialized Player Variables - Not sure if needed...

    //Current
    public float darkMatter = 0;
    public float darkMatterPebbles = 0;

    //TPs
    public bool[] activeTps;



    /// <summary>
    /// Starts at the origin until set.
    /// </summary>
    public Vector3 kingPosition = new Vector3();
    public int stainedGlass;

    #endregion

    #region ControlsConfigurationClass

    /// <summary>
    /// Both control options start off.
    /// </summary>
    public static bool mouseAiming = false, mouseCameraMoving = false;
    #endregion

    #region Internal - DoubleArrow/ArrowAfterAereal

    //DoubleArrow/ArrowAfterAereal
    public static bool _damageAfterDash, _damageAfterTP, _freeArrowAfterAerealRecover, _slashAfterAerealRecover;

    #endregion

    /// <summary>
    /// Static flag, false until set elsewhere.
    /// </summary>
    public static bool noclip;

    #region Changelog - Not Sure Needed

    /// <summary>
    /// This array pairs index by index with sceneEntryPoints, and both hold 15 entries. Index 11
    /// gives "OrbTempleOutside" with entry 0, index 12 gives "OrbTempleInside" with entry 1, and
    /// every other index gives "WOTFTeleport" with entry 2. Adding a scene means adding to both
    /// arrays at the same index.
    /// </summary>
    public static string[] sceneNameList = { "WOTFTeleport", "WOTFTeleport", "WOTFTeleport", "WOTFTeleport",
        "WOTFTeleport", "WOTFTeleport", "WOTFTeleport", "WOTFTeleport", "WOTFTeleport", "WOTFTeleport", "WOTFTeleport", 
        "OrbTempleOutside", "OrbTempleInside", "WOTFTeleport", "WOTFTeleport" };

    public static int[] sceneEntryPoints = { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 0, 1, 2, 2 };

    #endregion
}






/// <summary>
/// Expects a BoxCollider2D, a MovingPlatform and an Animator on the same GameObject, because each
/// is fetched with GetComponent on every use.
/// </summary>
public class LaserCentinelController : MonoBehaviour
{
    public Transform laser;
    public SpriteRenderer sprite;
    public float alertModeDuration;
    public float alertModeSpeed;
    public float patrolModeSpeed;
    public float prepareTime;

    [Header("MMFeedbacks")]
    [SerializeField]
    private MoreMountains.Feedbacks.MMFeedbacks regularMovement;
    [SerializeField]
    private MoreMountains.Feedbacks.MMFeedbacks alertMovement;

    /// <summary>
    /// For prepareTime the sentinel stands still with its box collider off, so that collider cannot
    /// raise a trigger during warm-up. After that, patrol feedbacks, patrol speed and the collider
    /// come on together.
    /// </summary>
    IEnumerator Start()
    {
        GetComponent<BoxCollider2D>().enabled = false;
        gameObject.GetComponent<MoreMountains.CorgiEngine.MovingPlatform>().SetMovementSpeed(0);

        yield return new WaitForSeconds(prepareTime);

        regularMovement?.PlayFeedbacks();
        gameObject.GetComponent<MoreMountains.CorgiEngine.MovingPlatform>().SetMovementSpeed(patrolModeSpeed);
        GetComponent<BoxCollider2D>().enabled = true;
    }

    /// <summary>
    /// Stops both feedback sets so neither keeps playing after the sentinel is gone.
    /// </summary>
    private void OnDestroy()
    {
        regularMovement?.StopFeedbacks();
        alertMovement?.StopFeedbacks();
    }

    /// <summary>
    /// Every player entry starts a fresh AlertMode coroutine.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "Player")
        {
            StartCoroutine(AlertMode());

        }
    }

    IEnumerator AlertMode()
    {
        GetComponent<Animator>().SetBool("laserOn", true);
        alertMovement?.PlayFeedbacks();
        regularMovement?.StopFeedbacks();

        // On Mythic difficulty the sentinel stops dead for 0.3 s before speeding up. On other
        // difficulties it keeps its current speed for 0.15 s.
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            gameObject.GetComponent<MoreMountains.CorgiEngine.MovingPlatform>().SetMovementSpeed(0);
            yield return new WaitForSeconds(.3f);
        }
        else 
        {
            yield return new WaitForSeconds(.15f);
        }

        

        gameObject.GetComponent<MoreMountains.CorgiEngine.MovingPlatform>().SetMovementSpeed(alertModeSpeed);
        yield return new WaitForSeconds(alertModeDuration);

        // Restores the patrol state in reverse order of how alert mode began.
        alertMovement?.StopFeedbacks();
        regularMovement?.PlayFeedbacks();
        GetComponent<Animator>().SetBool("laserOn", false);
        gameObject.GetComponent<MoreMountains.CorgiEngine.MovingPlatform>().SetMovementSpeed(patrolModeSpeed);
    }
}
