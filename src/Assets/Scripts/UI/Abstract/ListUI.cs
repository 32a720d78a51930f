using Rewired;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Vertical container displaying child objects of type ListItemUI, with navigation stuff implemented
/// Items are sorted based on their position in hierarchy, from parent to child. It should not be modified outside the class (hence encapsulation), CurrentItemSelected should be used instead
/// </summary>
public class ListUI<T> : MonoBehaviour where T : ListItemUI
{
    /// <summary>
    /// Speed of movement between items that don't fit in viewport
    /// </summary>
    [Header("Settings")]
    [SerializeField] private float scrollSpeed = 1000f;

    /// <summary>
    /// Hold-to-repeat timing: the first step of a held direction waits scrollFirstDelay, and later
    /// steps wait scrollDelay.
    /// </summary>
    [SerializeField] private float scrollFirstDelay = 0.25f;
    [SerializeField] private float scrollDelay = 0.1f;
    [SerializeField, Rewired.ActionIdProperty(typeof(RewiredConsts.Action))] private int interactAction;

    [Header("References")] [SerializeField]
    private RectTransform listViewport;
    //The container, to be moving inside of the viewport
    [SerializeField] protected RectTransform listContent;
    [SerializeField] private RectTransform listScrollUpImage;
    [SerializeField] private RectTransform listScrollDownImage;
    
    //All child objects
    protected readonly List<T> _items = new List<T>();
    //The Player ref by Rewired, from system 0 to access inputs
    protected Player _player;
    private bool _enabled = false;
    private int _currentItemIndex = 0;
    private float _nextScrollTime;
    
    /// <summary>
    /// Indexes _items directly, so it throws while the list is empty.
    /// </summary>
    public T CurrentItemSelected => _items[_currentItemIndex];
    public List<T> AllItems => _items;

    protected virtual void Awake()
    {
        _player = ReInput.players.GetPlayer(0);

        // Includes inactive children. The list follows hierarchy order, and AddItem keeps that in
        // sync through sibling indices.
        _items.AddRange(listContent.GetComponentsInChildren<T>(true)); 
    }

    private void Update()
    {
        if (!_enabled) return;
        
        UpdateSelection();
        UpdateScroll();
        Interact();
    }

    protected virtual void UpdateSelection()
    {
        //Receiving left stick input from Rewired player
        float verticalAxis = _player.GetAxis(RewiredConsts.Action.UIVertical);
        // Analog sticks need half a tilt to register. Keyboard and mouse report a full -1 or 1, so
        // a smaller threshold is enough.
        float vertDeadZone = .5f;
        //Checks if the last active controller is the keyboard or the mouse
        //These have no analog stick, the input is digital which makes the axis return -1 or 1 when moving
        if (ReInput.controllers.GetLastActiveControllerType().Equals(ControllerType.Keyboard) 
            || ReInput.controllers.GetLastActiveControllerType().Equals(ControllerType.Mouse))
        {
            vertDeadZone = .15f;
        }
        
        //Check value entre -1 and 1, avec change if deux sens sur l'axe Y
        if (verticalAxis < -vertDeadZone)
        {
            // Down moves to the next index and never wraps past the last item. Unscaled time keeps
            // navigation working while Time.timeScale is 0.
            if (_currentItemIndex < _items.Count - 1 && Time.unscaledTime > _nextScrollTime)
            {
                SetSelected(_currentItemIndex + 1);
                // If the previous deadline passed more than scrollFirstDelay ago, this counts as a
                // fresh press and the next step waits the longer delay. With 0.25 and 0.1, a held
                // direction steps at t, t+0.25, t+0.35, t+0.45.
                if (Time.unscaledTime - _nextScrollTime > scrollFirstDelay)
                {
                    _nextScrollTime = Time.unscaledTime + scrollFirstDelay;
                    return;
                }
                _nextScrollTime = Time.unscaledTime + scrollDelay;
                return;
            }
        }
        else if (verticalAxis > vertDeadZone)
        {
            if (_currentItemIndex > 0 && Time.unscaledTime > _nextScrollTime)
            {
                SetSelected(_currentItemIndex - 1);
                if (Time.unscaledTime - _nextScrollTime > scrollFirstDelay)
                {
                    _nextScrollTime = Time.unscaledTime + scrollFirstDelay;
                    return;
                }
                _nextScrollTime = Time.unscaledTime + scrollDelay;
            }
        }
    }

    protected virtual void UpdateScroll()
    {
        //This part relies on Rect based values, no Matrix4 transformations for precise scrolling
        //So, we get a value from both listviewport and listitem already transformed in the world position thanks to Unity, which turns the anchor position (basically, of the ui element) into a world position basic vector3
  
        //This is the value we update. 0 : don't move, >0 : go down (display the stuff we are selecting beneath), <0 : go up (display what we are selecting upfront)
        float scrollValue = 0f;
        // World Corners, corresponds to the size * anchor of the ui elements, in a world space vector 3 (ex: the Viewport value when scrolling from the top follows the viewport's RectTransform)
        Vector3[] listViewportWorldCorners = new Vector3[4];
        listViewport.GetWorldCorners(listViewportWorldCorners);
        //Identical - just we get it for the selected object, and the position is updated thanks to Update()
        Vector3[] worldCorners = new Vector3[4];
        // This also needs a non-empty list. It runs every enabled frame so the selection is kept
        // inside the viewport.
        _items[_currentItemIndex].RTransform.GetWorldCorners(worldCorners);
        
        //World corners gives us the values:
        //Bottom Left: worldCorners[0]
        //Top Left: worldCorners[1]
        //Top Right:  worldCorners[2]
        //Bottom Right: worldCorners[3]
        
        //First condition: The Item Bottom Left > Bottom Left Viewport value means that the selected item is outside the viewport. Thus, we calculate the extent needed to be fully visible by inserting ABSOLUTE position for both values (whether it goes up or down we use absolute world position)
        //Else, if Top Left (so element is above the viewport entirely) is lower than the top left of the viewport - then scroll by the extent respectively (once again absolute position)
        if (listViewportWorldCorners[0].y > worldCorners[0].y)
        {
            // The item sticks out below: viewport bottom 100 and item bottom 60 give +40, moving
            // the content up by 40.
            scrollValue = listViewportWorldCorners[0].y - worldCorners[0].y;
        }
        else if (listViewportWorldCorners[1].y < worldCorners[1].y)
        {
            // The item sticks out above: viewport top 500 and item top 540 give -40.
            scrollValue = listViewportWorldCorners[1].y - worldCorners[1].y;
        }
        
        //Then, we need the final position (scrollvalue is just the extent we need, so we add it to our current position and transform it to lock the z axis)
        Vector2 targetPosition = listContent.position + Vector3.up * scrollValue;
        //See about that Vector2 now: Vec2.smoothdamp takes an initial velocity (ref: so it can return the new one) - but since we control the scroll speed inside, we can leave it at 0
        Vector2 initialVelocity = new Vector2();
        // Velocity is reset to zero every frame, and unscaled delta keeps the scroll running
        // during pause.
        listContent.position = Vector2.SmoothDamp(listContent.position, targetPosition, ref initialVelocity, 0f, scrollSpeed, Time.unscaledDeltaTime);

        //Finally we get ride of the up/down arrows if unnecessary.
        Vector3[] listViewportWorldCornersAfterScroll = new Vector3[4];
        // Content corners after the move, compared with the viewport corners taken before it.
        listContent.GetWorldCorners(listViewportWorldCornersAfterScroll);
        if (listScrollUpImage != null)
        {
            // The up arrow shows while content extends above the viewport top.
            listScrollUpImage.gameObject.SetActive(listViewportWorldCorners[1].y < listViewportWorldCornersAfterScroll[1].y);
        }

        if (listScrollDownImage != null)
        {
            // The down arrow shows while content extends below the viewport bottom.
            listScrollDownImage.gameObject.SetActive(listViewportWorldCorners[0].y > listViewportWorldCornersAfterScroll[0].y);
        }
    }

    protected virtual void Interact()
    {
        if (_player.GetButtonDown(interactAction))
        {
            _items[_currentItemIndex].Interact();
        }
    }

    public virtual void Enable()
    {
        _enabled = true;
    }

    public virtual void Disable()
    {
        _enabled = false;
    }

    public virtual void SetSelected(int index)
    {
        // Deselect before changing the index so only one item is marked. The index is not
        // range-checked here.
        _items[_currentItemIndex].SetSelected(false);
        _currentItemIndex = index;
        _items[_currentItemIndex].SetSelected(true);
    }

    public virtual void ResetScroll()
    {
        // Reselection only happens when the index is not already 0; the content position is zeroed
        // either way.
        if (_currentItemIndex > 0)
        {
            _items[_currentItemIndex].SetSelected(false);
            _currentItemIndex = 0;
            _items[_currentItemIndex].SetSelected(true);
        }
        listContent.anchoredPosition = Vector2.zero;
    }

    public virtual T InstanceNewItem(int index, T itemPrefab)
    {
        // Parented to listContent at spawn; AddItem then sets its sibling and list position.
        T item = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity, listContent);

        return AddItem(index, item);
    }
    
    /// <summary>
    /// Does not spawn the prefab inside the container
    /// </summary>
    public virtual T AddItem(int index, T newItem)
    {
        // Out-of-range indices go to the ends: with 3 items, 10 becomes 3 (append) and -2 becomes
        // 0. Sibling index matches list index only while listContent has no other children.
        index = Mathf.Clamp(index, 0, _items.Count);
        //Now we set its hierarchical position so it respects the ordering we discussed above
        newItem.transform.SetSiblingIndex(index);
        _items.Insert(index, newItem);
        return newItem;
    }

    public virtual void RemoveItem(int index)
    {
        // Destroy is deferred to the end of the frame, but the list entry is removed at once.
        Destroy(_items[index].gameObject);
        _items.RemoveAt(index);
        // The selection is moved to the last item and reselected only when it fell past the new
        // end. Removing the only item leaves the index at 0 with an empty list.
        if (_currentItemIndex >= _items.Count && _items.Count > 0)
        {
            _currentItemIndex = _items.Count - 1;
            _items[_currentItemIndex].SetSelected(true);
        }
    }

    protected virtual void Start()
    {
    }
}
