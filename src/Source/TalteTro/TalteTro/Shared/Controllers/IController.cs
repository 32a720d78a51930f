/*
 * Abstract base for Unity behaviours that drive a Corgi Engine character. It caches component
 * references, refreshes the facing direction every frame, keeps a player-in-range flag, and routes
 * health and respawn events to virtual hooks. Awake fills any reference left empty in the
 * Inspector from this GameObject. Start, which runs after every Awake, subscribes the hooks to the
 * cached Health and AutoRespawn. Subclasses that override Awake, Start or Update must call the
 * base version, or these references, subscriptions and the facing direction are not set. Outside
 * callers set the in-range flag through OnControllerEnter and OnControllerExit. LookAtPlayer turns
 * the character toward the shared player object.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public abstract class IController : MonoBehaviour
{
    /// <summary>
    /// The getters expose the protected fields read-only, so other scripts can use the references
    /// but cannot replace them.
    /// </summary>
    public GameObject EnemyBody { get { return enemyBody; } }
    public Transform CodeTransform { get { return codeTransform; } }
    public bool CustomComponents { get { return customComponents; } }
    public Rigidbody2D RigidBody { get { return rigidBody; } }
    public Animator CharacterAnimator { get { return characterAnimator; } }
    public CorgiController CorgiController { get { return corgiController; } }
    public Character Character { get { return character; } }
    public CharacterHorizontalMovement CharacterHorizontalMovement { get { return characterHorizontalMovement; } }
    public CharacterFly CharacterFly { get { return characterFly; } }
    public CharacterGravity CharacterGravity { get { return characterGravity; } }
    public Health Health { get { return health; } }
    public AutoRespawn AutoRespawn { get { return autoRespawn; } }
    public DamageOnTouch DamageOnTouch { get { return damageOnTouch; } }
    public AIBrain AIBrain { get { return aiBrain; } }
    public AIActionPatrol AIActionPatrol { get { return aiActionPatrol; } }
    public AIActionFlyPatrol AIActionFlyPatrol { get { return aiActionFlyPatrol; } }
    public DetectorLineAeternum DetectorLineAeternum { get { return detectorLineAeternum; } }
    public Vector3 FacingDirection { get { return facingDirection; } }
    public bool PlayerInRange { get { return playerInRange; } }


    [Header("References")]
    [SerializeField] protected GameObject enemyBody;
    [SerializeField] protected Transform codeTransform;

    /// <summary>
    /// customComponents only controls, through ShowIf, whether the fields below are drawn in the
    /// Inspector. Awake looks up every empty field whatever its value.
    /// </summary>
    [Header("Components")]
    public bool customComponents;

    /// <summary>
    /// Awake only searches this GameObject with GetComponent. A component that sits on another
    /// object, such as a child, must be assigned here by hand, or the field stays null.
    /// </summary>
    [SerializeField, ShowIf("customComponents")] protected Rigidbody2D rigidBody;
    [SerializeField, ShowIf("customComponents")] protected Animator characterAnimator;
    [SerializeField, ShowIf("customComponents")] protected CorgiController corgiController;
    [SerializeField, ShowIf("customComponents")] protected Character character;
    [SerializeField, ShowIf("customComponents")] protected CharacterHorizontalMovement characterHorizontalMovement;
    [SerializeField, ShowIf("customComponents")] protected CharacterFly characterFly;
    [SerializeField, ShowIf("customComponents")] protected CharacterGravity characterGravity;
    [SerializeField, ShowIf("customComponents")] protected Health health;
    [SerializeField, ShowIf("customComponents")] protected AutoRespawn autoRespawn;
    [SerializeField, ShowIf("customComponents")] protected DamageOnTouch damageOnTouch;
    [SerializeField, ShowIf("customComponents")] protected AIBrain aiBrain;
    [SerializeField, ShowIf("customComponents")] protected AIActionPatrol aiActionPatrol;
    [SerializeField, ShowIf("customComponents")] protected AIActionFlyPatrol aiActionFlyPatrol;
    [SerializeField, ShowIf("customComponents")] protected DetectorLineAeternum detectorLineAeternum;

    /// <summary>
    /// Holds Vector3.right or Vector3.left once Update has run with a Character present. Without a
    /// Character it stays Vector3.zero.
    /// </summary>
    protected Vector3 facingDirection;
    protected bool playerInRange;

    protected virtual void OnEnable()
    {
        // Unity runs Awake before the first OnEnable, so a Health found in Awake is already set
        // here. Every later re-enable resets the flicker again.
        if (health != null)
        {
            health.ResetFlick();
        }
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void Awake()
    {
        // Unity's overloaded bool test treats a missing or destroyed reference as empty. Only
        // empty fields are looked up, so Inspector assignments take priority.
        if (!rigidBody) { rigidBody = GetComponent<Rigidbody2D>(); }
        if (!characterAnimator) { characterAnimator = GetComponent<Animator>(); }
        if (!corgiController) { corgiController = GetComponent<CorgiController>(); }
        if (!character) { character = GetComponent<Character>(); }
        if (!characterHorizontalMovement) { characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>(); }
        if (!characterFly) { characterFly = GetComponent<CharacterFly>(); }
        if (!characterGravity) { characterGravity = GetComponent<CharacterGravity>(); }
        if (!health)
        {
            // ResetFlick runs here only when Health was found by lookup, not when it was assigned
            // in the Inspector. OnEnable covers both cases.
            health = GetComponent<Health>();

            if (health != null)
            {
                health.ResetFlick();
            }
        }
        if (!autoRespawn) { autoRespawn = GetComponent<AutoRespawn>(); }
        if (!damageOnTouch) { damageOnTouch = GetComponent<DamageOnTouch>(); }
        if (!aiBrain) { aiBrain = GetComponent<AIBrain>(); }
        if (!aiActionPatrol) { aiActionPatrol = GetComponent<AIActionPatrol>(); }
        if (!aiActionFlyPatrol) { aiActionFlyPatrol = GetComponent<AIActionFlyPatrol>(); }
        if (!detectorLineAeternum) { detectorLineAeternum = GetComponent<DetectorLineAeternum>(); }
    }

    protected virtual void Start()
    {
        // Start runs only once per object, so disabling and re-enabling it does not add these
        // handlers a second time.
        if (health)
        {
            health.OnHitDamage += OnEnemyHitDamage;
            health.OnDeath += OnEnemyDeath;
            health.OnRevive += OnEnemyRevive;
        }

        if (autoRespawn)
        {
            autoRespawn.OnReset += OnEnemyReset;
        }
    }

    protected virtual void Update()
    {
        if (character != null)
        {
            // Recomputed every frame, so flips made by the Character itself are picked up here
            // without extra calls.
            facingDirection = character.IsFacingRight ? Vector3.right : Vector3.left;
        }
    }

    /// <summary>
    /// OnControllerEnter and OnControllerExit only set the flag. Action and NoAction are empty
    /// hooks left to subclasses.
    /// </summary>
    public virtual void OnControllerEnter()
    {
        playerInRange = true;
    }

    public virtual void Action()
    {
    }

    public virtual void OnControllerExit()
    {
        playerInRange = false;
    }

    public virtual void NoAction()
    {
    }

    // Recomendado sempre dar um override nesse método para não cair em herança e bugar tudo
    protected virtual void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
    }

    // Recomendado sempre dar um override nesse método para não cair em herança e bugar tudo
    protected virtual void OnEnemyDeath()
    {
    }

    // Recomendado sempre dar um override nesse método para não cair em herança e bugar tudo
    protected virtual void OnEnemyRevive()
    {
    }

    // Recomendado sempre dar um override nesse método para não cair em herança e bugar tudo
    protected virtual void OnEnemyReset()
    {
    }

    // Recomendado sempre dar um override nesse método para não cair em herança e bugar tudo
    public virtual void OnOptimizerTurnOn()
    {
    }

    // Recomendado sempre dar um override nesse método para não cair em herança e bugar tudo
    public virtual void OnOptimizerTurnOff()
    {
    }

    public virtual void LookAtPlayer()
    {
        if (character == null)
        {
            return;
        }

        // Rotating the facing vector by the transform compares against the enemy's actual forward
        // direction when it is rotated. The conversion to Vector2 drops z.
        Vector2 enemyFaceVector = transform.rotation * facingDirection;
        // Reads KingVariables._theKing, so that object must exist before this method is called.
        Vector2 playerPositionVector = KingVariables._theKing.transform.position - transform.position;

        // An angle over 90 degrees means the player is behind the enemy. Example: facing (1,0)
        // with the player at offset (-3,1), the angle is about 161.6, so the enemy turns left. At
        // exactly 90, with the player straight above, nothing changes.
        if (Vector2.Angle(enemyFaceVector, playerPositionVector) > 90.0f)
        {
            if (character.IsFacingRight)
            {
                character.Face(Character.FacingDirections.Left);

                // Setting facingDirection at once means a second call in the same frame sees the
                // new direction and does not flip back.
                facingDirection = Vector3.left;
            }
            else
            {
                character.Face(Character.FacingDirections.Right);

                facingDirection = Vector3.right;
            }
        }
    }
}
