/*
 * Grows the circle collider's radius from its starting value to finalRadius over duration with a
 * DOTween tween, then destroys the object.
 */
using DG.Tweening;
using UnityEngine;

public class CosmosMiniChaosProjectileDamageTrail : MonoBehaviour
{
	[SerializeField] private float duration;
	[SerializeField] private float finalRadius;
	[SerializeField] private CircleCollider2D circleCollider;

	private void Awake()
	{
		if (circleCollider == null)
		{
			circleCollider = GetComponent<CircleCollider2D>();
		}
	}

	private void Start()
	{
		DOVirtual.Float(circleCollider.radius, finalRadius, duration, value => { circleCollider.radius = value; })
			.OnComplete(() => { Destroy(gameObject); });
	}
}
