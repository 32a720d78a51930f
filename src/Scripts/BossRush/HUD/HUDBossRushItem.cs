using System.Collections.Generic;
using UnityEngine;

namespace _0___Telvitor.Scripts.BossRush.HUD
{
    /// <summary>
    /// An item of a boss circular selector: the boss or group it shows, and whether it is the selected one
    /// </summary>
    public class HUDBossRushItem<T> : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private List<CanvasGroup> focusCanvasGroups = new();

        public RectTransform RectTransform => rectTransform;
        public CanvasGroup CanvasGroup => canvasGroup;

        /// <summary>
        /// Shown only while the item is in front
        /// </summary>
        public List<CanvasGroup> FocusCanvasGroups => focusCanvasGroups;

        public bool Selected { get; private set; }
        public T Item { get; private set; }
        public HUDBossCircularSelector<T> ParentCircularSelector { get; private set; }

        public virtual void Select()
        {
            Selected = true;
        }

        public virtual void Deselect()
        {
            Selected = false;
        }

        public virtual void Load(T item, HUDBossCircularSelector<T> hudBossCircularSelector)
        {
            Item = item;
            ParentCircularSelector = hudBossCircularSelector;
        }
    }
}
