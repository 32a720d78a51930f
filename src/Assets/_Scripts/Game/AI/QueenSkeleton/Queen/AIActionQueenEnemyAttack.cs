/*
 * Runs the queen's ranged attack and handles her death and revive. Initialization caches Health
 * and a soul container. Each state entry starts Attack, which zeroes fly speed and waits idle. It
 * then steps the animator through prepare and attack, fires a homing missile at the king, returns
 * to golem idle, waits, and clears ActionInProgress. On death, every coroutine stops. A palace
 * enemy sets the Death bool and is killed through autoRespawn a frame later, while any other enemy
 * has its animator disabled. Revive reverses whichever change death made.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionQueenEnemyAttack : AIActionBrarolio
{
	private static readonly int Status = Animator.StringToHash("status");
	[SerializeField]
    private bool palaceEnemy;
	[SerializeField]
	private float idleTimeBeforeAttack;

	[SerializeField]
	private float preChargeAttackTime;

	[SerializeField]
	private float waitTimeAfterAttack;

	[SerializeField]
	private float chargeAttackTime;
	
	[SerializeField]
	private MissileController projectilePrefab;

	[SerializeField]
	private Transform projectileSpawnPoint;

	[SerializeField]
	private MMFeedbacks attackFeedbacks;

	protected Health _health;
	
	private CharacterSoulContainer _characterSoulContainer;

	protected override void Initialization()
	{
		_health = GetComponent<Health>();
		_characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);

		if (_characterSoulContainer == null)
		{
			_characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
		}
	}

	public override void OnEnterState()
	{
		base.OnEnterState();
		StartCoroutine(Attack());
	}

	private IEnumerator Attack()
	{
		// Zeroed before the first wait, so the whole sequence, idle wait included, runs with zero
		// fly speed.
		characterFly.FlySpeed = 0f;

		yield return new WaitForSeconds(idleTimeBeforeAttack);

		animator.SetInteger(Status, (int)BrarolioStatusAISkeleton.GolemPrepareAttack);

		yield return new WaitForSeconds(preChargeAttackTime);

		animator.SetInteger(Status, (int)BrarolioStatusAISkeleton.GolemAttack);
        attackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(chargeAttackTime);

		// A missing prefab skips the shot, but the animator still returns to idle and
		// ActionInProgress is still cleared.
		if (projectilePrefab)
		{
			Vector2 targetDirection = KingVariables._theKing.transform.position - projectileSpawnPoint.position;
			Quaternion rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, targetDirection), Vector3.forward);
			MissileController missile = Instantiate(projectilePrefab, projectileSpawnPoint.position, rotation);
			missile.Target = KingVariables._theKing.transform;

			if (_characterSoulContainer != null)
			{
				missile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
			}
		}

		animator.SetInteger(Status, (int)BrarolioStatusAISkeleton.GolemIdle);

		yield return new WaitForSeconds(waitTimeAfterAttack);

		ActionInProgress = false;
	}

	

    protected virtual void OnEnable()
	{
		// Health is fetched here when it is not yet cached, so the subscription does not depend on
		// Initialization having run first.
		if (_health == null)
		{
			_health = gameObject.GetComponent<Health>();
		}
            
		if (_health != null)
		{
			_health.OnDeath += OnDeath;
			_health.OnRevive += OnRevive;
		}
	}

	protected virtual void OnDisable()
	{
		if (_health != null)
		{
			_health.OnDeath -= OnDeath;
		}
	}

	protected virtual void OnDeath()
	{
		// Stopping every coroutine ends any Attack in progress, so no missile is fired after
		// death.
		StopAllCoroutines();
		attackFeedbacks?.StopFeedbacks();

        if (palaceEnemy)
        {
            StartCoroutine(DelayedDeath()); 
        }
        else
        {
            animator.enabled = false;
            return;
        }

    }

    private IEnumerator DelayedDeath()
    {
        animator.SetBool("Death", true);
        // A one-frame wait lets the animator receive the Death bool before autoRespawn.Kill.
        yield return null;
       
        autoRespawn.Kill();
    }

    protected virtual void OnRevive()
	{
		if (palaceEnemy)
		{
            animator.SetBool("Death", false);
        }
        else
        {
			animator.enabled = true;
			return;
        }
		
		
	}
}
