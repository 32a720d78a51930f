/*
 * Exposes a serialized scene name and caches an Animator found on this object or its children.
 */
using UnityEngine;

public class MapThrone : MonoBehaviour
{
	[SerializeField]
	private string sceneName;

	public string SceneName => sceneName;

	public Animator ThroneAnimator { get; private set; }

	private void Awake()
	{
		ThroneAnimator = GetComponentInChildren<Animator>();
	}
}
