/*
 * Pauses a parent object while this child's renderer is off-screen. On becoming invisible it
 * disables the parent's CorgiController and, where they exist, its Character, Pushable and
 * SpriteRenderer. On becoming visible it enables them again. If the parent has no SpriteRenderer,
 * the assigned _model object is turned off and on instead. The parent needs a CorgiController,
 * because both callbacks use it without checking for null.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class VisibleOnCameraParent : MonoBehaviour {
	private CorgiController _corgiController;
	private Character _character;
	private SpriteRenderer _renderer;
	private Pushable _pushable;
	[SerializeField] public GameObject _model;
	private void Start()
	{
		_corgiController = transform.parent.GetComponent<CorgiController>();
		// Optional components are stored only when the parent has them. A missing one stays null,
		// and the toggles below skip it.
		if (transform.parent.GetComponent<Character>() != null) {
			_character = transform.parent.GetComponent<Character>();
		}
		if (transform.parent.GetComponent<Pushable>() != null) {
			_pushable = transform.parent.GetComponent<Pushable>();
		}
		if (transform.parent.GetComponent<SpriteRenderer>() != null)
			_renderer = transform.parent.GetComponent<SpriteRenderer>();
	}
 
	private void OnBecameInvisible()
	{
		deactivate();
	}
 
	private void OnBecameVisible()
	{
		
		_corgiController.enabled = true;
		if (_character != null) {
			_character.enabled = true;
		}
		if (_pushable != null) {
			_pushable.enabled = true;
		}
		// The renderer, when present, takes priority; _model is only used as the fallback.
		if (_renderer != null)
			_renderer.enabled = true;
		else
			_model.SetActive(true);
	}

	private void deactivate() {
		_corgiController.enabled = false;
		if (_character != null) {
			_character.enabled = false;
		}
		if (_pushable != null) {
			_pushable.enabled = false;
		}
		if (_renderer != null)
			_renderer.enabled = false;
		else
		if (_model!=null)
		_model.SetActive(false);	
	}
}
