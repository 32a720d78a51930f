/*
 * Shows an arrow clamped to the screen edge whenever the target's screen position falls outside a
 * margin rectangle, and hides it otherwise. Margins are authored for 1920x1080 and scaled to the
 * current resolution. The arrow is turned along the line from the crosshair to its own position.
 */
using UnityEngine;

public class UIArrowIndicator : MonoBehaviour
{
	[SerializeField]
	private RectTransform crosshair;

	[SerializeField]
	private GameObject indicatorImage;

	[SerializeField]
	private RectTransform target;

	[SerializeField]
	private float screenLeftBorder;

	[SerializeField]
	private float screenRightBorder;

	[SerializeField]
	private float screenTopBorder;

	[SerializeField]
	private float screenBottomBorder;

	private RectTransform _indicator;

	private Camera _uiCamera;

	private void Awake()
	{
		_indicator = (RectTransform)base.transform;
		_uiCamera = Camera.main;
	}

	private void Update()
	{
		// Scale factors for the margins; at 3840 wide a left border of 50 becomes 100 pixels.
		float num = (float)Screen.width / 1920f;
		float num2 = (float)Screen.height / 1080f;
		Vector2 vector = _uiCamera.WorldToScreenPoint(target.position);
		Vector2 vector2 = new Vector2(screenLeftBorder * num, (float)Screen.width - screenRightBorder * num);
		Vector2 vector3 = new Vector2(screenBottomBorder * num2, (float)Screen.height - screenTopBorder * num2);
		if (vector.x < vector2.x || vector.x > vector2.y || vector.y < vector3.x || vector.y > vector3.y)
		{
			if (!indicatorImage.activeSelf)
			{
				indicatorImage.SetActive(true);
			}
			Vector3 vector4 = new Vector3(Mathf.Clamp(vector.x, vector2.x, vector2.y), Mathf.Clamp(vector.y, vector3.x, vector3.y));
			Vector3 position = _uiCamera.ScreenToWorldPoint(vector4);
			// Keeps the indicator's own depth so only its screen position changes.
			position.z = _indicator.position.z;
			_indicator.position = position;
			// Angle from the right axis to the crosshair-to-indicator vector, so the arrow points
			// away from the crosshair toward the edge.
			float angle = Vector2.SignedAngle(Vector2.right, _indicator.position - crosshair.position);
			_indicator.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		}
		else if (indicatorImage.activeSelf)
		{
			indicatorImage.SetActive(false);
		}
	}
}
