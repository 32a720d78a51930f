/*
 * Toggles a bishop enemy's Animator off on death and back on at revive, unless the enemy is marked
 * as a palace enemy. BishopDeathController sets the Death animator bool on enemy death and calls
 * autoRespawn.Kill two frames later, then clears the bool on revive.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIBishopFly : MonoBehaviour
{
	[SerializeField]
	private bool palaceEnemy; 

	private Animator _animator;

	[SerializeField]
	private MMFeedbacks flyFeedbacks;

	private void Start()
	{  
		// Palace enemies return before subscribing, so this component never toggles their
		// animator.
		if(palaceEnemy)
		{
			return;
		}
		if (gameObject.GetComponent<Health>())
		{
			GetComponent<Health>().OnDeath += onDeath;
            GetComponent<Health>().OnRevive += onRevive;
		}

		if (gameObject.GetComponent<Animator>() != null)
		{
			_animator = gameObject.GetComponent<Animator>();
		}
	}

	void playFly()
	{
        flyFeedbacks?.PlayFeedbacks();
	}

	void onDeath()
	{
		if(_animator)
		{
			_animator.enabled = false;
		} 

	}

	void onRevive()
	{
		if (_animator)
		{
			_animator.enabled = true;
          
		}
	}

}

public class BishopDeathController : IController
{
	protected override void OnEnemyDeath()
	{
		base.OnEnemyDeath();
		StartCoroutine(DelayedDeath());	}

	private System.Collections.IEnumerator DelayedDeath()
	{
		characterAnimator.SetBool("Death", true);
		
		// The two frame waits let the animator receive the Death bool before autoRespawn.Kill
		// runs.
		yield return null;
		yield return null;
		autoRespawn.Kill();
	}

	protected override void OnEnemyRevive()
	{
		base.OnEnemyRevive();
		characterAnimator.SetBool("Death", false);
	}
}
