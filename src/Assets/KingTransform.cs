/*
 * Publishes the king object's components and settings through static KingVariables fields, so
 * other code can reach them without lookups. Awake fills every reference and resets the perk and
 * marker values to their starting numbers. OnDestroy nulls the references again, and Update pushes
 * the king's position to a global shader property every frame. Because the fields are static,
 * whichever instance ran Awake last is the one they point to.
 */
using MoreMountains.CorgiEngine;
using Scripts.Controller;
using UnityEngine;

public class KingTransform : MonoBehaviour
{
    /// <summary>
    /// Copied into KingVariables._secretPosition in Awake and not read anywhere else in this class.
    /// </summary>
    public Transform secretPosition;
    /// <summary>
    /// Copied into KingVariables._firstFallObj in Awake, alongside secretPosition.
    /// </summary>
    public GameObject firstFallObj;

    /// <summary>
    /// Cached property ID, so Update does not hash the name string on every frame.
    /// </summary>
    private static readonly int PlayerPos = Shader.PropertyToID("PlayerPos");

    private void Awake()
    {
        // The skill, bow and dark matter spawner lookups search this object and its children,
        // while the rest look only on this object. Any component that is missing is stored as
        // null.
        KingVariables._theKing = gameObject;
        KingVariables._skillController = gameObject.GetComponentInChildren<SkillController>();
        KingVariables._bowController = gameObject.GetComponentInChildren<BowController>();
        KingVariables._kingAnimator = gameObject.GetComponent<Animator>();
        KingVariables._corgiController = gameObject.GetComponent<CorgiController>();
        KingVariables._Character = gameObject.GetComponent<Character>();
        KingVariables._rigidbody2D = GetComponent<Rigidbody2D>();
        KingVariables._boxCollider2D = GetComponent<BoxCollider2D>();
        KingVariables._characterDash = GetComponent<CharacterDash>();
        KingVariables._characterGravity = GetComponent<CharacterGravity>();
        KingVariables._characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>();
        KingVariables._characterRun = GetComponent<CharacterRun>();
        KingVariables._characterJump = GetComponent<CharacterJump>();
        KingVariables._characterInventory = GetComponent<CharacterInventory>();
        KingVariables._characterWallClinging = GetComponent<CharacterWallClinging>();
        KingVariables._characterWalljump = GetComponent<CharacterWalljump>();
        KingVariables._characterHealing = GetComponent<CharacterHealing>();
        KingVariables._health = GetComponent<Health>();
        KingVariables._healthController = GetComponent<HealthController>();
        KingVariables._characterSoul = GetComponent<CharacterSoul>();
        KingVariables._characterMoveCameraAround = GetComponent<CharacterMoveCameraAround>();
        KingVariables._secretPosition = secretPosition;
        KingVariables._firstFallObj = firstFallObj;
        KingVariables._darkMatterSpawner = GetComponentInChildren<DarkMatterSpawner>();
        KingVariables._characterMagnetItems = GetComponent<CharacterMagnetItems>();
        // Perk-driven values are reset on each Awake, so a newly created king starts from these
        // numbers instead of carrying over what the previous one accumulated.
        KingVariables._critRate = 0;
        KingVariables._critDamage = 110;
        KingVariables._bloodCostTotalReduction = 0;
        KingVariables._moreCoinsPerks = 0;
        KingVariables._extraBulletTimePerks = 0;
        KingVariables._extraImmuneTimePerks = 0;
        KingVariables._basicAttackSpeedPerks = 0;
        KingVariables._healSpeedPerks = 0;
        KingVariables._arrowCDPerks = 0;
        KingVariables._totalBloodPerSecond = 0;
        KingVariables.maxGreenMarkers = 0;
        KingVariables.maxRedMarkers = 0;
        KingVariables.maxYellowMarkers = 0;
        KingVariables._damageAfterDash = false;
        KingVariables._damageAfterTP = false;
        KingVariables._freeArrowAfterAerealRecover = false;
        KingVariables._slashAfterAerealRecover = false;
    }

    /// <summary>
    /// Only the object references are cleared here; the numeric and flag values stay until the next
    /// Awake resets them.
    /// </summary>
    private void OnDestroy()
    {
        KingVariables._theKing = null;
        KingVariables._skillController = null;
        KingVariables._bowController = null;
        KingVariables._kingAnimator = null;
        KingVariables._corgiController = null;
        KingVariables._Character = null;
        KingVariables._rigidbody2D = null;
        KingVariables._boxCollider2D = null;
        KingVariables._characterDash = null;
        KingVariables._characterGravity = null;
        KingVariables._characterHorizontalMovement = null;
        KingVariables._characterRun = null;
        KingVariables._characterJump = null;
        KingVariables._characterInventory = null;
        KingVariables._characterWallClinging = null;
        KingVariables._characterWalljump = null;
        KingVariables._characterHealing = null;
        KingVariables._health = null;
        KingVariables._healthController = null;
        KingVariables._characterSoul = null;
        KingVariables._characterMoveCameraAround = null;
        KingVariables._secretPosition = null;
        KingVariables._firstFallObj = null;
        KingVariables._darkMatterSpawner = null;
        KingVariables._characterMagnetItems = null;
    }

    /// <summary>
    /// Returns this object's own transform; GetKingPosition and SetKingPosition read and write its
    /// world position in the same way.
    /// </summary>
    public Transform GetKingTransform()
    {
        return GetComponent<Transform>().transform;
    }

    public Vector3 GetKingPosition()
    {
        return GetComponent<Transform>().transform.position;
    }

    public void SetKingPosition(Vector3 pos)
    {
        GetComponent<Transform>().transform.position = pos;
    }

    private void Update()
    {
        // Runs every frame, so any shader that reads the global PlayerPos vector sees the king's
        // current world position.
        Shader.SetGlobalVector(PlayerPos, transform.position);
    }
}
