/*
 * Drives a carousel of HUD items placed around a circle and seen edge-on. Load builds one prefab
 * item per entry, and Activate turns on per-frame input. Update then eases a fractional index
 * toward the selected one and repositions every item from it. The index itself is unbounded and is
 * only wrapped when picking the highlighted item; this works because each item's placement repeats
 * every item-count steps. Deactivate stops input and deselects all items.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fungus;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Rewired;
using ToolBox.Pools;
using UnityEngine;
using UnityEngine.UI;
using _0___Telvitor.Scripts.BossRush.HUD;

public class HUDBossCircularSelector<T> : MonoBehaviour
{
    [SerializeField] protected CanvasGroup canvasGroup;

    [SerializeField] protected float circularRadius;

    [SerializeField] protected int index;

    [SerializeField] protected HUDBossRushItem<T> prefab;

    [SerializeField] protected Transform parent;

    [SerializeField] protected float scaleVariation = 1.0f;
    [SerializeField] protected AnimationCurve scaleCurve = new(new Keyframe(0, 0), new Keyframe(1, 1));

    [SerializeField] protected float alphaVariation = 0.5f;
    [SerializeField] protected AnimationCurve alphaCurve = new(new Keyframe(0, 0), new Keyframe(1, 1));
    [SerializeField] protected AnimationCurve alphaFocusCurve = new(new Keyframe(0, 0), new Keyframe(1, 1));

    [SerializeField] protected float transitionSmooth = 1;

    [SerializeField, ReadOnly] protected List<HUDBossRushItem<T>> menuItems = new();
    
    [SerializeField, BoxGroup("Colors")] private Image aura;
    [SerializeField, BoxGroup("Colors")] private Image hole;

    [BoxGroup("Colors"), SerializeField] private Color normalColor;

    public Color NormalColor
    {
        get => normalColor;
        set => normalColor = value;
    }

    [BoxGroup("Colors"), SerializeField] private Color disabledColor;

    public Color DisabledColor
    {
        get => disabledColor;
        set => disabledColor = value;
    }

    [BoxGroup("Colors"), SerializeField] private Color completedColor;

    public Color CompletedColor
    {
        get => completedColor;
        set => completedColor = value;
    }

    [SerializeField, BoxGroup("Feedbacks")]
    private MMFeedbacks changeItemFeedbacks;

    private bool Active { get; set; } = false;
    private int _itemIndex;
    private float _nextInput;

    private Player _player;

    public CanvasGroup CanvasGroup => canvasGroup;

    /// <summary>
    /// Eased copy of index that drives the layout; it equals index once the motion settles.
    /// </summary>
    private float _smoothedIndex;
    
    protected void Start()
    {
        _player = ReInput.players.GetPlayer(0);
    }

    protected void Update()
    {
        if (!Active)
            return;
        
        CheckControls();

        // Covers a fraction deltaTime * transitionSmooth of the remaining gap each frame, so
        // higher transitionSmooth values settle faster.
        _smoothedIndex = Mathf.Lerp(_smoothedIndex, index, Time.deltaTime * transitionSmooth);

        UpdatePositions();
    }

    public void ChangeColor(Color color)
    {
        hole.color = new Color(color.r, color.g, color.b, hole.color.a);
        
        // The aura gets the same hue at 40% strength, e.g. (1, 0.5, 0) becomes (0.4, 0.2, 0); both
        // images keep their own alpha.
        aura.color = new Color(color.r/2.5f, color.g/2.5f, color.b/2.5f, aura.color.a);
    }

    private void CheckControls()
    {
        // _nextInput is the unscaled time before which input is ignored, so a held button steps
        // once per delay and a zero time scale does not stall it.
        if (_nextInput - Time.unscaledTime >= 0.0f)
            return;

        if (_player.GetButton(88))
        {
            menuItems[_itemIndex].Deselect();
            index += 1;
            // C# % keeps the sign of index, so negative results are shifted into range: with 5
            // items, index -1 gives -1 and then 4.
            var result = index % menuItems.Count;

            _itemIndex = result < 0 ? menuItems.Count + result : result;

            menuItems[_itemIndex].Select();
            
            _nextInput = Time.unscaledTime + (_nextInput < 0.0f ? 0.25f : 0.2f);

            changeItemFeedbacks.Play(true);
        }

        if (_player.GetButton(89))
        {
            menuItems[_itemIndex].Deselect();
            index -= 1;
            var result = index % menuItems.Count;
            
            _itemIndex = result < 0 ? menuItems.Count + result : result;
            
            menuItems[_itemIndex].Select();
            
            _nextInput = Time.unscaledTime + (_nextInput < 0.0f ? 0.25f : 0.2f);
            changeItemFeedbacks.Play(true);
        }
    }
    
    public void Activate()
    {
        Active = true;

        // Snapping avoids a sweep from a stale eased value. Load must have added at least one item
        // first, because this indexes menuItems.
        _smoothedIndex = index;
        
        menuItems[_itemIndex].Select();
    }

    public void Deactivate()
    {
        Active = false;

        foreach (var menuItem in menuItems)
        {
            menuItem.Deselect();
        }
        
        // Update stops once the selector is inactive, so after 0.3 s the eased index is snapped
        // and every item is placed at its final spot.
        DOVirtual.DelayedCall(0.3f, (() =>
        {
            _smoothedIndex = index;
            UpdatePositions();
        }));
    }

    /// <summary>
    /// Replaces every item with a fresh prefab instance bound to this selector. index and
    /// _itemIndex are kept, not reset.
    /// </summary>
    public virtual void Load(List<T> items)
    {
        foreach (var menuItem in menuItems)
        {
            Destroy(menuItem.gameObject);
        }

        menuItems.Clear();

        foreach (var bossConfig in items)
        {
            var instance = Instantiate(prefab, parent);

            instance.Load(bossConfig, this);
            
            menuItems.Add(instance);
        }
        
        UpdatePositions();
    }

    private void UpdatePositions()
    {
        for (var i = 0; i < menuItems.Count; i++)
        {
            SetItemPosition(i, _smoothedIndex);
        }
    }

    private void SetItemPosition(int itemIndex, float selectedItem)
    {
        float difference = itemIndex - selectedItem;

        // The angle is difference/count of a full turn, so the selected item sits at angle 0:
        // centered, at full scale and at the top of the curves.
        float vertPositionAngleRad = (Mathf.Approximately(difference, 0) ? 0 : ((1f / menuItems.Count) * difference)) * Mathf.PI * 2;
        if (itemIndex == menuItems.Count)
            vertPositionAngleRad = 1f - (1f / menuItems.Count);

        // With 4 items and item 0 selected: item 1 at π/2 goes to +radius with curve value 0.5;
        // item 2 at π sits at x 0 with curve value 0, the lowest point of the scale and alpha
        // curves; item 3 at 3π/2 goes to -radius.
        float positionCurveForCurrentItem = Mathf.Sin(vertPositionAngleRad) / 2f + .5f;

        float scaleCurveForCurrentItem = Mathf.Sin(vertPositionAngleRad + Mathf.PI / 2) / 2f + .5f;
        menuItems[itemIndex].RectTransform.anchoredPosition = new Vector2(Mathf.Lerp(-circularRadius, circularRadius, positionCurveForCurrentItem), 0);
        menuItems[itemIndex].RectTransform.localScale = Vector3.Lerp(Vector3.one * scaleVariation, Vector3.one, scaleCurve.Evaluate(scaleCurveForCurrentItem));
        
        menuItems[itemIndex].CanvasGroup.alpha = Mathf.Lerp(alphaVariation, 1.0f, alphaCurve.Evaluate(scaleCurveForCurrentItem));
        foreach (var focusCanvasGroup in menuItems[itemIndex].FocusCanvasGroups)
        {
            focusCanvasGroup.alpha = Mathf.Lerp(0, 1.0f, alphaFocusCurve.Evaluate(scaleCurveForCurrentItem));
        }

        // Sibling order follows the same value so nearer items draw on top; with 4 items the
        // selected one gets 3 and the opposite one gets 0.
        menuItems[itemIndex].RectTransform.SetSiblingIndex(Mathf.RoundToInt(scaleCurveForCurrentItem * (menuItems.Count - 1)));
    }
}
