using UnityEngine;

/// <summary>
/// Slides a HUD panel in from its hidden offset, keeps it shown for the seconds asked, then slides it out again.
/// The shown position is the one the panel has in the scene.
/// </summary>
public class UISlider : MonoBehaviour
{
    [SerializeField]
    private Vector2 hiddenOffset = new Vector2(0f, 200f);
    [SerializeField]
    private float slideTime = 0.3f;

    private RectTransform _rectTransform;
    private Vector2 _shownPosition;
    private float _hideTime;

    public bool Shown => Time.time < _hideTime;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _shownPosition = _rectTransform.anchoredPosition;
        _rectTransform.anchoredPosition = _shownPosition + hiddenOffset;
    }

    public void Show(float seconds)
    {
        _hideTime = Mathf.Max(_hideTime, Time.time + seconds);
    }

    private void Update()
    {
        var target = Shown ? _shownPosition : _shownPosition + hiddenOffset;
        var speed = hiddenOffset.magnitude / Mathf.Max(slideTime, 0.01f);

        _rectTransform.anchoredPosition = Vector2.MoveTowards(_rectTransform.anchoredPosition, target, speed * Time.deltaTime);
    }
}
