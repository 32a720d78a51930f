/*
 * On enemy death, sets the animator's Death bool and calls autoRespawn.Kill two frames later. On
 * revive, it clears the bool after the base handling runs.
 */
using System.Collections;
using UnityEngine;

public class QueenEnemyController : IController
{
    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
		StartCoroutine(DelayedDeath());	}

	private IEnumerator DelayedDeath()
	{
		characterAnimator.SetBool("Death", true);
		
		// The two frame waits let the animator take the Death bool before the kill.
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
