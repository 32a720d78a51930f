/*
 * Briefly speeds up a wind material's time value when a Player-tagged collider enters this
 * object's trigger, then eases it back. Awake caches the sprite renderer, box collider and
 * AmplifyMaterialParameters. Start fits the collider to the sprite's bounds. Each trigger entry
 * restarts Move, which ramps TimeA up over about half a second, pauses, ramps it down again and
 * finally restores the base value captured on the first run.
 */
using System.Collections;
using UnityEngine;

public class WindOnCollision : MonoBehaviour
{
	[SerializeField] private float windTimeModAddition = 1f;

	private SpriteRenderer _spriteRenderer;
	private BoxCollider2D _boxCollider2D;
	private AmplifyMaterialParameters _materialParameters;

	private bool _values;
	private float _initTimeMod;

	private void Awake()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
		_boxCollider2D = GetComponent<BoxCollider2D>();
		_materialParameters = _spriteRenderer.GetComponent<AmplifyMaterialParameters>();
	}

	private void Start()
	{
		var localBounds = _spriteRenderer.transform.InverseTransformBounds(_spriteRenderer.bounds);
		_boxCollider2D.size = localBounds.size;
		_boxCollider2D.offset = localBounds.center;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.CompareTag("Player"))
		{
			// Stopping any running Move first means a new entry restarts the ramp instead of
			// leaving two coroutines writing TimeA at once.
			StopAllCoroutines();
			StartCoroutine(Move());
		}
	}

	private IEnumerator Move()
	{
		// The base value is read only once, so a restart in the middle of a ramp still returns to
		// the original TimeA and not to an already raised one.
		if (!_values)
		{
			_values = true;
			_initTimeMod = _materialParameters.TimeA;
		}

		var finalTimeMod = _initTimeMod + windTimeModAddition;

		// i grows by deltaTime / 0.5, so each ramp takes about 0.5 seconds; at 60 fps each step
		// adds about 0.033, which gives roughly 30 frames.
		for (var i = 0f; i <= 1f; i += Time.deltaTime / 0.5f)
		{
			_materialParameters.TimeA = Mathf.Lerp(_initTimeMod, finalTimeMod, i);
			_materialParameters.ApplyProperties();
			yield return null;
		}

		yield return new WaitForSeconds(0.1f);

		for (var i = 0f; i <= 1f; i += Time.deltaTime / 0.5f)
		{
			_materialParameters.TimeA = Mathf.Lerp(finalTimeMod, _initTimeMod, i);
			_materialParameters.ApplyProperties();
			yield return null;
		}

		yield return new WaitForSeconds(0.1f);

		// The loops stop as soon as i passes 1, usually before an exact lerp at 1, so the base
		// value is written explicitly at the end.
		_materialParameters.TimeA = _initTimeMod;
		_materialParameters.ApplyProperties();
	}
}
