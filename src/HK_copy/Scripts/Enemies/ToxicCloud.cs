/*
 * Makes the player's horizontal input inverted for duration seconds when the player first enters
 * this trigger.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ToxicCloud : MonoBehaviour
{
	
	[SerializeField] private float duration;

	private bool _applied;
	
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (_applied)
		{
			return;
		}
		
		if (other.CompareTag("Player"))
		{
			_applied = true;
			// The coroutine runs on the player's movement component, so it is tied to that object
			// rather than the cloud.
			KingVariables._characterHorizontalMovement.StartCoroutine(InvertInputCoroutine());
		}
	}

	private IEnumerator InvertInputCoroutine()
	{
		var endTime = Time.time + duration;

		while (Time.time < endTime)
		{
			KingVariables._characterHorizontalMovement.InvertInput = true;
			yield return null;
		}

		KingVariables._characterHorizontalMovement.InvertInput = false;
	}
}
