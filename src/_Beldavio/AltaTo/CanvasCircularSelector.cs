/*
 * Lays out menuItems as a carousel faked on one horizontal line. Each frame the shown index eases
 * toward Index. Every item is then placed by its phase on a circle: a sine of the phase gives its
 * x offset between +circularRadius and -circularRadius. A quarter-turn-shifted sine gives its
 * front-to-back depth, which drives scale, alpha, focus alpha and sibling order.
 */
using NaughtyAttributes;
using UnityEngine;

public class CanvasCircularSelector : MonoBehaviour
{
    [SerializeField] private float circularRadius;
    [SerializeField] private float index;

    /// <summary>
    /// Scale and alpha of an item at the back of the circle; the front item lerps to 1.
    /// </summary>
    [SerializeField] private float scaleVariation = 1f;
    [SerializeField] private AnimationCurve scaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    [SerializeField] private float alphaVariation = .5f;
    [SerializeField] private AnimationCurve alphaCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [SerializeField] private AnimationCurve alphaFocusCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    [SerializeField] private float transitionSmooth = 1f;

    [SerializeField] private CarouselItem[] menuItems;

    private float _smoothedIndex;

    public float Index
    {
        get => index;
        set => index = value;
    }

    private void Awake()
    {
        InitializeArrays();
    }

    private void Update()
    {
        // Exponential easing: with transitionSmooth 1 at 60 fps, the shown index covers about 1.7%
        // of the remaining gap each frame.
        _smoothedIndex = Mathf.Lerp(_smoothedIndex, index, Time.deltaTime * transitionSmooth);

        for (var i = 0; i < menuItems.Length; i++) SetItemPosition(i, _smoothedIndex);
    }

    [Button]
    private void InitializeArrays()
    {
    }

    private void SetItemPosition(int itemIndex, float selectedItem)
    {
        // moviendo rectTransform
        var input = itemIndex + selectedItem;
        // Phase is (itemIndex + selectedItem) / item count; with 4 items and selectedItem 0, item
        // 1 sits at a quarter turn.
        var newTime = Mathf.Approximately(input, 0) ? 0 : 1f / menuItems.Length * input;

        var sinAngle = newTime * 2 * Mathf.PI;

        if (itemIndex == menuItems.Length) sinAngle = 1f - 1f / menuItems.Length;

        // time2 sets x and time3 is depth (1 front, 0 back); with 4 items and selectedItem 0, item
        // 0 gets time2 0.5, x 0 and time3 1, and item 2 gets time3 0.
        var time2 = Mathf.Sin(sinAngle) / 2f + .5f;
        var time3 = Mathf.Sin(sinAngle + Mathf.PI / 2f) / 2f + .5f;

        menuItems[itemIndex]._rectTransform.anchoredPosition =
            new Vector2(Mathf.Lerp(circularRadius, -circularRadius, time2), 0);

        // our function
        menuItems[itemIndex]._rectTransform.localScale =
            Vector3.Lerp(Vector3.one * scaleVariation, Vector3.one, scaleCurve.Evaluate(time3));

        // our function
        menuItems[itemIndex]._canvasGroup.alpha = Mathf.Lerp(alphaVariation, 1f, alphaCurve.Evaluate(time3));

        foreach (var canvasGroup in menuItems[itemIndex]._focusCanvasGroups)
        {
            canvasGroup.alpha = Mathf.Lerp(0, 1, alphaFocusCurve.Evaluate(time3));
        }

        // Items further forward get a higher sibling index and are drawn on top; with 4 items the
        // front one gets index 3.
        menuItems[itemIndex]._rectTransform.SetSiblingIndex(Mathf.RoundToInt(time3 * (menuItems.Length - 1)));
    }

    private float CheckMaxIndex(float indexMark)
    {
        if (indexMark > menuItems.Length) indexMark -= menuItems.Length;

        return indexMark;
    }

    [System.Serializable]
    private class CarouselItem
    {
        public RectTransform _rectTransform;
        public CanvasGroup _canvasGroup;
        public CanvasGroup[] _focusCanvasGroups;
    }
}
