/*
 * Starts the clip already playing on a layer at a random normalized time between min and max, so
 * copies of the same object are out of step, then applies any configured layer weights.
 */
using UnityEngine;

public class scrAnimationDelay : MonoBehaviour {
	Animator anim;
	AnimatorClipInfo[] aniClipInfo;
	[Range(0, 1)]
	public float min;
	[Range(0,1)]
	public float max=1;
	float delay;
	[SerializeField]
	int layer;
	[SerializeField]
	AniLayerWeight[] layerweight;
	[System.Serializable]
	class AniLayerWeight{
		public int layer;
		public float weight;
	}


	void Start () {
		delay = Random.Range (min, max);
		anim = GetComponent<Animator> ();
		// A clip must already be playing on this layer when Start runs, because element 0 is read
		// without checking the array.
		aniClipInfo = anim.GetCurrentAnimatorClipInfo (layer);
		string Idlename = aniClipInfo [0].clip.name;
		// Here delay is a normalized time, so 0.5 starts halfway through the clip.
		anim.Play (Idlename, layer, delay);
		if (layerweight.Length > 0) {
			foreach (AniLayerWeight x in layerweight) {
				anim.SetLayerWeight (x.layer, x.weight);
			}
		}
	}
}
