/*
 * Turns the target object off one second after this renderer becomes invisible. Becoming visible
 * again cancels that pending call and turns the target back on.
 */
using UnityEngine;

public class VisibleOnCamera : MonoBehaviour {
	public GameObject gameobject;
	private void OnBecameInvisible()
	{
		Invoke("deactivate", 1f);
	}
 
	private void OnBecameVisible()
	{
		CancelInvoke();
		gameobject.SetActive(true);
	}
	private void deactivate() {
		gameobject.SetActive(false);
	}
}
