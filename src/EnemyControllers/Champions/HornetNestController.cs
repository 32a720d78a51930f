/*
 * Spawns hornet prefabs at the nest's position while Action is being called, capping how many are
 * alive and spacing spawns by timeBetweenSpawn. Each spawn plays the feedbacks and attack trigger
 * at once and creates the hornet 0.35 s later through a DOTween delayed call. A hornet's Health
 * death event removes it from the tracked list, freeing a slot under the cap. On death the nest
 * unsubscribes from its hornets; on revive it forgets them and allows an immediate spawn.
 */
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

public class HornetNestController : IController
{
    private static readonly int AnimatorAttack = Animator.StringToHash("Attack");
    private static readonly int AnimatorHit = Animator.StringToHash("Hit");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");
    private static readonly int AnimatorReset = Animator.StringToHash("Reset");
    #region Variables

	[BoxGroup("Spawner")]
	[SerializeField]
	[Header("Settings")]
	private int maxHornetsAlive;
	[SerializeField]
	[BoxGroup("Spawner")]
	private float timeBetweenSpawn;
	[BoxGroup("Spawner")]
	[SerializeField]
	[Header("References")]
	private GameObject hornetPrefab;

	[SerializeField]
	[BoxGroup("Spawner")]
	[Header("Feedbacks")]
	private MMFeedbacks spawnFeedbacks;

	/// <summary>
	/// Zero lets the first in-range call spawn at once; Action sets it before the delayed hornet
	/// exists, so repeat calls within timeBetweenSpawn return early.
	/// </summary>
	private float _nextSpawnTime;

	private readonly List<Health> _hornetsAlive = new();
	#endregion

	#region Enemy Controller Functions

	public override void Action()
	{
		// Example: with maxHornetsAlive 3 and three tracked hornets, every call returns here until
		// one dies.
		if (_hornetsAlive.Count >= maxHornetsAlive || Time.time < _nextSpawnTime)
		{
			return;
		}
		
		DOVirtual.DelayedCall(0.35f, () =>
		{
			var newHornet = Instantiate(hornetPrefab, transform.position, Quaternion.identity).GetComponentInChildren<Health>();
			newHornet.OnHealthDeath += OnHornetDeath;
			_hornetsAlive.Add(newHornet);
		});
		
		spawnFeedbacks.Play(true);
		characterAnimator.SetTrigger(AnimatorAttack);
		_nextSpawnTime = Time.time + timeBetweenSpawn;
	}
	
	protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
	{
		base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);
		characterAnimator.SetTrigger(AnimatorHit);
	}

	protected override void OnEnemyDeath()
	{
		foreach (var hornet in _hornetsAlive)
		{
			hornet.OnHealthDeath -= OnHornetDeath;
		}
		characterAnimator.SetTrigger(AnimatorDeath);
	}

	private void OnHornetDeath(Health hornetHealth)
	{
		_hornetsAlive.Remove(hornetHealth);
	}

	protected override void OnEnemyRevive()
	{
		base.OnEnemyRevive();
		_hornetsAlive.Clear();
		_nextSpawnTime = 0f;
		characterAnimator.SetTrigger(AnimatorReset);
	}

	#endregion
}
