/*
 * Base enemy behaviour: Awake caches its own transform and the sibling EnemyReferences, and Start
 * hooks the Health hit and death events. Each Update refreshes facingDirection from the Character,
 * then calls Action while the player is in range or NoAction otherwise. OnControllerEnter and
 * OnControllerExit set the flag that picks between the two. The Look methods share one rule: if
 * the target lies more than 90 degrees from the current facing, the Character turns to the
 * opposite side and facingDirection follows. Freeze stops touch damage and horizontal movement.
 */
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

public class EnemyController : MonoBehaviour
{
	#region Variables

	/// <summary>
	/// Enemy Components
	/// </summary>
	[HideInInspector]
	public Transform transform;

	/// <summary>
	/// Taken from the EnemyReferences on this GameObject in Awake; Start, Update, OnEnable and the
	/// Look and Freeze methods read it directly, so that component must exist.
	/// </summary>
	[HideInInspector]
	public EnemyReferences references;

	/// <summary>
	/// Prefab reference.
	/// </summary>
	[SerializeField]
	protected GameObject warningInstantiatePosition;

	/// <summary>
	/// Enemy orientation
	/// </summary>
	protected Vector3 facingDirection;

	/// <summary>
	/// Bool used to check if player came close enough to the enemy 
	/// </summary>
	protected bool playerInRange;

	#endregion

	#region Properties

	public GameObject WarningInstantiatePosition
	{
		get => warningInstantiatePosition;
	}

	public Vector3 FacingDirection
	{
		get => facingDirection;
		set => facingDirection = value;
	}

	public bool PlayerInRange
	{
		get => playerInRange;
		set => playerInRange = value;
	}

	#endregion

	#region Monobehaviour Functions

	protected virtual void Awake()
	{
		// This class declares its own transform field, hiding the inherited property; assigning
		// base.transform makes both refer to the same Transform.
		transform = base.transform;
		references = GetComponent<EnemyReferences>();
	}

	protected virtual void Start()
	{
		// Events are hooked only when a Health is assigned; Unity's bool conversion also counts a
		// destroyed object as absent.
		if (references.Health)
		{
			references.Health.OnHitDamage += OnEnemyHitDamage;
			references.Health.OnDeath += OnEnemyDeath;
		}
	}

	protected virtual void Update()
	{
		if (references.Character != null)
		{
			// Refreshed every frame from the Character, which the Look methods also turn, so the
			// two stay in step.
			facingDirection = references.Character.IsFacingRight ? Vector3.right : Vector3.left;
		}

		if (PlayerInRange)
		{
			Action();
			return;
		}
		
		NoAction();
	}

	/// <summary>
	/// Unity runs OnEnable after Awake on activation, so references is already set here; each
	/// re-enable resets the Health flicker.
	/// </summary>
	protected virtual void OnEnable()
	{
		transform = base.transform;
		
		if (references.Health != null)
		{
			references.Health.ResetFlick();
		}
	}

	protected virtual void OnDisable()
	{
		
	}

	#endregion

	/// <summary>
	/// Called when player entered detection range
	/// </summary>
	public virtual void OnControllerEnter()
	{
		playerInRange = true;
	}

	public virtual void Action()
	{

	}

	/// <summary>
	/// Called when player exited detection range
	/// </summary>
	public virtual void OnControllerExit()
	{
		playerInRange = false;
	}

	public virtual void NoAction()
	{

	}

	/// <summary>
	/// Health Events
	/// </summary>
	protected virtual void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
	{
		// Hits on a receiver that is no longer alive are ignored.
		if (!receiver.IsAlive) return;
		instigator.TryGetComponent(out DamageOnTouch component);
	}

	protected virtual void OnEnemyDeath()
	{

	}

	[Button(null, EButtonEnableMode.Playmode)]
	public virtual void LookAtPlayer()
	{
		if (references.Character == null)
		{
			return;
		}
		// Rotation turns the local facing into world space; the offset to the king is cut to 2D
		// for the angle test.
		var enemyDirectionRelativeToWorld = transform.rotation * facingDirection;
		var direction = (Vector2)(KingVariables._theKing.transform.position - transform.position);

		// Example: facing right (1,0) with the king at offset (-3,1) gives about 161.6 degrees,
		// over 90, so the Character turns left. At exactly 90, with the king straight above,
		// facing is kept.
		if (Vector2.Angle(enemyDirectionRelativeToWorld, direction) > 90f)
		{
			if (references.Character.IsFacingRight)
			{
				references.Character.Face(Character.FacingDirections.Left);
				facingDirection = Vector3.left;
			}
			else
			{
				references.Character.Face(Character.FacingDirections.Right);
				facingDirection = Vector3.right;
			}
		}
	}

	/// <summary>
	/// Same test as LookAtPlayer, with origin and rotation taken from references.CodeTransform
	/// instead of this object's transform.
	/// </summary>
	public virtual void LookAtPlayerFromCodeTransform()
	{
		if (references.Character == null)
		{
			return;
		}
		var enemyDirectionRelativeToWorld = references.CodeTransform.rotation * facingDirection;
		var direction = (Vector2)(KingVariables._theKing.transform.position - references.CodeTransform.position);

		if (Vector2.Angle(enemyDirectionRelativeToWorld, direction) > 90f)
		{
			if (references.Character.IsFacingRight)
			{
				references.Character.Face(Character.FacingDirections.Left);
				facingDirection = Vector3.left;
			}
			else
			{
				references.Character.Face(Character.FacingDirections.Right);
				facingDirection = Vector3.right;
			}
		}
	}

	/// <summary>
	/// Measures from the Rigidbody2D position while still using CodeTransform's rotation.
	/// </summary>
	public virtual void LookAlPlayerFromRigidbody()
	{
		if (references.Character == null)
		{
			return;
		}
		var enemyDirectionRelativeToWorld = references.CodeTransform.rotation * facingDirection;
		var direction = (Vector2)KingVariables._theKing.transform.position - references.RigidBody.position;

		if (Vector2.Angle(enemyDirectionRelativeToWorld, direction) > 90f)
		{
			if (references.Character.IsFacingRight)
			{
				references.Character.Face(Character.FacingDirections.Left);
				facingDirection = Vector3.left;
			}
			else
			{
				references.Character.Face(Character.FacingDirections.Right);
				facingDirection = Vector3.right;
			}
		}
	}

	/// <summary>
	/// As LookAtPlayerFromCodeTransform, but aiming at any given transform.
	/// </summary>
	public virtual void LookAtTransformFromCodeTransform(Transform transformToLook)
	{
		if (references.Character == null)
		{
			return;
		}
		var enemyDirectionRelativeToWorld = references.CodeTransform.rotation * facingDirection;
		var direction = (Vector2)(transformToLook.position - references.CodeTransform.position);

		if (Vector2.Angle(enemyDirectionRelativeToWorld, direction) > 90f)
		{
			if (references.Character.IsFacingRight)
			{
				references.Character.Face(Character.FacingDirections.Left);
				facingDirection = Vector3.left;
			}
			else
			{
				references.Character.Face(Character.FacingDirections.Right);
				facingDirection = Vector3.right;
			}
		}
	}

	/// <summary>
	/// As LookAlPlayerFromRigidbody, but aiming at any given transform.
	/// </summary>
	public virtual void LookAtTransformFromRigidbody(Transform transformToLook)
	{
		if (references.Character == null)
		{
			return;
		}
		var enemyDirectionRelativeToWorld = references.CodeTransform.rotation * facingDirection;
		var direction = (Vector2)transformToLook.position - references.RigidBody.position;

		if (Vector2.Angle(enemyDirectionRelativeToWorld, direction) > 90f)
		{
			if (references.Character.IsFacingRight)
			{
				references.Character.Face(Character.FacingDirections.Left);
				facingDirection = Vector3.left;
			}
			else
			{
				references.Character.Face(Character.FacingDirections.Right);
				facingDirection = Vector3.right;
			}
		}
	}

	[Button(null, EButtonEnableMode.Playmode)]
	public virtual void Freeze()
	{
		// DamageOnTouch must be assigned; movement is zeroed only when a
		// CharacterHorizontalMovement exists, and no method here undoes either change.
		references.DamageOnTouch.enabled = false;
		if (references.CharacterHorizontalMovement != null)
		{
			references.CharacterHorizontalMovement.MovementSpeedMultiplier = 0f;
		}
	}
}
