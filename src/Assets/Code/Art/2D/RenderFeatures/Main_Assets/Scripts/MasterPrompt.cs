/*
 * Picks the action id to prompt for, optionally taking it from externalSelectedAction, caches the
 * first child Image, then waits until the input system is ready before fetching player 0.
 */
using System.Collections;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class MasterPrompt : MonoBehaviour
{
	//reference variables
	[Rewired.ActionIdProperty(typeof(RewiredConsts.Action))]
	[SerializeField] protected int selectedAction = 5;

	public bool useExternalSelectedAction;
	public int externalSelectedAction;
	public bool hold;
	Player _player;
	Controller _currentController;

	Image _image;

	private IEnumerator Start()
	{
		if (useExternalSelectedAction)
			selectedAction = externalSelectedAction;
		_image = GetComponentInChildren<Image>();
		yield return new WaitUntil(() => ReInput.isReady);
		_player = ReInput.players.GetPlayer(0);
	}
}
