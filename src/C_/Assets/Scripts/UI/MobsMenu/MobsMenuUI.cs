/*
 * Builds a scrolling list of mob cards and moves a single selection through it, showing the
 * selected card's sprite in a large image and keeping that card inside the viewport. Everything
 * past list building is gated by _collectionUnlocked, read in OnEnable from whether the
 * "MobsMenuEnabled" key exists. Selection changes come from two hold-to-repeat coroutines on one
 * axis, from four-card jumps on two buttons in Update, and from resets in OnDisable; each goes
 * through SetSelected, and AutoMoveScroll follows the result every frame. Time is unscaled
 * throughout, so the menu works while Time.timeScale is zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Feedbacks;
using Rewired;
using Scripts.Controller.MobsCollectionControllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MobsMenuUI : MonoBehaviour
{
    [Header("List References")]
    [SerializeField]
    private MobCardItem itemPrefab;

    [SerializeField]
    private RectTransform listViewport;

    [SerializeField]
    private RectTransform listContent;

    [SerializeField]
    private RectTransform listScrollUpImage;

    [SerializeField]
    private RectTransform listScrollDownImage;

    [Header("Other")]
    [SerializeField]
    private TMP_Text progressText;

    [SerializeField]
    private Image mobImage;

    [SerializeField]
    private Sprite[] mobsSprites;

    [SerializeField]
    private float scrollSpeed = 1000;

    [SerializeField]
    private float fastScrollSpeed = 20000;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks listScrollFeedbacks;

    private readonly List<MobCardItem> _allItems = new List<MobCardItem>();
    private Player               _player;
    /// <summary>
    /// Highest valid index into _allItems; stays -1 until FillList runs, and also when the list is
    /// empty.
    /// </summary>
    private int                  _maxIndex      = -1;
    /// <summary>
    /// -1 means nothing is selected yet; SetSelected plays no feedback for a move from -1.
    /// </summary>
    private int                  _currentIndex  = -1;
    private MobCardItem          _currentSelected;
    private Coroutine            _scrollDownCoroutine;
    private Coroutine            _scrollUpCoroutine;
    private float                _nextFastScrollTime;
    /// <summary>
    /// OnEnable runs before Start on first activation, before the list exists, so this flag leaves
    /// the first selection and coroutine start to Start.
    /// </summary>
    private bool                 _firstStart = true;
    private bool                 _collectionUnlocked = false;

    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);

        // The list is built even while the collection is locked, so a later unlock only needs
        // OnEnable to start input handling.
        FillList();

        // List scrolls
        if (_collectionUnlocked)
        {
            SelectFirst();

            _scrollDownCoroutine = StartCoroutine(ScrollDownCoroutine());
            _scrollUpCoroutine   = StartCoroutine(ScrollUpCoroutine());
        }

        _firstStart = false;
    }

    private void OnEnable()
    {
        // Rechecked on every enable, so an unlock takes effect the next time the menu opens.
        _collectionUnlocked = ESAsync.KeyExists("MobsMenuEnabled");

        if (_collectionUnlocked == false) return;
        if (_firstStart == false)
        {
            SelectFirst();

            // List scrolls
            _scrollDownCoroutine = StartCoroutine(ScrollDownCoroutine());
            _scrollUpCoroutine   = StartCoroutine(ScrollUpCoroutine());
        }
        
        progressText.text = $"{MobsCollectionController.CurrentCollectionPercentage:0.##} %";
    }

    private void OnDisable()
    {
        if (_collectionUnlocked == false) return;
        
        // List scrolls
        if (_scrollDownCoroutine != null)
            StopCoroutine(_scrollDownCoroutine);
        if (_scrollUpCoroutine != null)
            StopCoroutine(_scrollUpCoroutine);
        // Resetting the content and the selection makes the menu reopen at the top.
        listContent.anchoredPosition = Vector2.zero;

        SelectFirst();
    }

    private void Update()
    {
        if (_collectionUnlocked == false) return;
        // Fast scroll
        FastScroll();

        // List scrolls
        AutoMoveScroll();
    }

    #region List scrolls

    private void FillList()
    {
        var allMobs = MobsCollectionController.MobsCollection.GetAllEnemies();

        for (var i = 0; i < allMobs.Length; i++)
        {
            // Cards are made only for enemies with a sprite at the same index: 12 enemies and 10
            // sprites give 10 cards and _maxIndex 9.
            if (mobsSprites.Length > i)
            {
                var newItem = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity, listContent);
                newItem.MobId      = allMobs[i];
                newItem.mobSprite  = mobsSprites[i];
                _allItems.Add(newItem);
            }
        }

        _maxIndex = _allItems.Count - 1;
    }

    private IEnumerator ScrollDownCoroutine()
    {
        do
        {
            yield return new WaitUntil
                (() => _player != null && ScrollDownConditions());

            SetSelected(_currentIndex + 1);

            // Waits about 0.3 s of real time (i grows by frame time / 0.3 until past 1), leaving
            // early if released; then the inner loop steps once every 0.1 s while the axis is
            // held.
            for (float i = 0; i <= 1; i += Time.unscaledDeltaTime / 0.3f)
            {
                yield return null;

                if (ScrollDownConditions() == false) break;
            }

            while (ScrollDownConditions())
            {
                SetSelected(_currentIndex + 1);

                yield return new WaitForSecondsRealtime(0.1f);
            }
        } while (isActiveAndEnabled);
    }

    private bool ScrollDownConditions()
    {
        var min = -0.5f;

        var lastControllerType = ReInput.controllers.GetLastActiveControllerType();
        if (lastControllerType.Equals(ControllerType.Keyboard) || lastControllerType.Equals(ControllerType.Mouse))
        {
            min = -0.1f;
        }

        // After keyboard or mouse input the threshold is -0.1 instead of -0.5, so a reading of
        // -0.3 moves down only in that case.
        return _player.GetAxis(15) < min;
    }

    /// <summary>
    /// Mirror of ScrollDownCoroutine, stepping to the previous card on positive axis readings above
    /// the threshold.
    /// </summary>
    private IEnumerator ScrollUpCoroutine()
    {
        do
        {
            yield return new WaitUntil(() => _player != null && ScrollUpConditions());
            SetSelected(_currentIndex - 1);
            for (float i = 0; i <= 1; i += Time.unscaledDeltaTime / 0.3f)
            {
                yield return null;

                if (ScrollUpConditions() == false) break;
            }

            while (ScrollUpConditions())
            {
                SetSelected(_currentIndex - 1);

                yield return new WaitForSecondsRealtime(0.1f);
            }
        } while (isActiveAndEnabled);
    }

    private bool ScrollUpConditions()
    {
        var max = 0.5f;

        var lastControllerType = ReInput.controllers.GetLastActiveControllerType();
        if (lastControllerType.Equals(ControllerType.Keyboard) || lastControllerType.Equals(ControllerType.Mouse))
        {
            max = 0.1f;
        }

        return _player.GetAxis(15) > max;
    }

    private void FastScroll()
    {
        // Button 90 jumps forward and takes priority over 91; both share one timer that allows a
        // jump every 0.2 s.
        if (_player.GetButton(90))
        {
            if (Time.unscaledTime > _nextFastScrollTime)
            {
                // Clamped to the end: from index 7 with _maxIndex 9 this selects 9, and pressing
                // again does nothing because SetSelected ignores the current index.
                SetSelected(Mathf.Min(_currentIndex + 4, _maxIndex));
                _nextFastScrollTime = Time.unscaledTime + 0.2f;
            }
        }
        else if (_player.GetButton(91))
        {
            if (Time.unscaledTime > _nextFastScrollTime)
            {
                SetSelected(Mathf.Max(_currentIndex - 4, 0));
                _nextFastScrollTime = Time.unscaledTime + 0.2f;
            }
        }
    }

    private void AutoMoveScroll()
    {
        if (!listViewport.gameObject.activeInHierarchy) return;
        if (!_currentSelected) return;

        var distance = 0f;

        var viewportCorners = new Vector3[4];
        listViewport.GetWorldCorners(viewportCorners);

        var selectedTCorners = new Vector3[4];
        _currentSelected.RTransform.GetWorldCorners(selectedTCorners);

        // Corner 0 is bottom-left and corner 1 top-left. A card bottom below the viewport bottom
        // gives a positive distance that moves content up, e.g. viewport bottom 100 and card
        // bottom 60 give 40; a card top above the viewport top gives a negative one.
        if (viewportCorners[0].y > selectedTCorners[0].y)
        {
            distance = viewportCorners[0].y - selectedTCorners[0].y;
        }
        else if (viewportCorners[1].y < selectedTCorners[1].y)
        {
            distance = viewportCorners[1].y - selectedTCorners[1].y;
        }

        var targetPos = (Vector2) listContent.position + Vector2.up * distance;
        // Velocity starts at zero on each call; scrollSpeed is the maximum speed passed to
        // SmoothDamp.
        var velocity = Vector2.zero;
        listContent.position = Vector2.SmoothDamp
            (listContent.position, targetPos, ref velocity, 0, scrollSpeed, Time.unscaledDeltaTime);

        var listContentCorners = new Vector3[4];
        listContent.GetWorldCorners(listContentCorners);
        // Each arrow shows while the content reaches past that edge of the viewport.
        listScrollUpImage.gameObject.SetActive(viewportCorners[1].y < listContentCorners[1].y);
        listScrollDownImage.gameObject.SetActive(viewportCorners[0].y > listContentCorners[0].y);
    }

    /// <summary>
    /// Same corner test as AutoMoveScroll, but sets the content to the target at once.
    /// </summary>
    private void MoveScrollInstant()
    {
        if (!listViewport.gameObject.activeInHierarchy) return;
        if (!_currentSelected) return;

        var distance = 0f;

        var viewportCorners = new Vector3[4];
        listViewport.GetWorldCorners(viewportCorners);

        var selectedTCorners = new Vector3[4];
        _currentSelected.RTransform.GetWorldCorners(selectedTCorners);

        if (viewportCorners[0].y > selectedTCorners[0].y)
        {
            distance = viewportCorners[0].y - selectedTCorners[0].y;
        }
        else if (viewportCorners[1].y < selectedTCorners[1].y)
        {
            distance = viewportCorners[1].y - selectedTCorners[1].y;
        }

        var targetPos = (Vector2) listContent.position + Vector2.up * distance;
        listContent.position = targetPos;

        var listContentCorners = new Vector3[4];
        listContent.GetWorldCorners(listContentCorners);
        listScrollUpImage.gameObject.SetActive(viewportCorners[1].y < listContentCorners[1].y);
        listScrollDownImage.gameObject.SetActive(viewportCorners[0].y > listContentCorners[0].y);
    }

    private void SelectFirst()
    {
        // Clearing the index first makes SetSelected(0) run even when card 0 is already selected,
        // without feedback; with an empty list nothing gets selected.
        _currentIndex = -1;
        SetSelected(0);
    }

    private void SetSelected(int index)
    {
        // Out-of-range requests are dropped, so callers can step past either end without checks.
        if(index == _currentIndex) return;
        if(index < 0 || index > _maxIndex) return;

        if(_currentIndex != -1) listScrollFeedbacks?.PlayFeedbacks();

        if (_currentSelected)
            _currentSelected.SetSelected(false);

        _currentIndex = index;

        _currentSelected = _allItems[_currentIndex];

        if (_currentSelected)
        {
            _currentSelected.SetSelected(true);
            // The card's sprite shows only when the card reports Visible; otherwise the override
            // is cleared.
            mobImage.overrideSprite = _currentSelected.Visible ? _currentSelected.mobSprite : null;
        }
        else
        {
            mobImage.overrideSprite = null;
        }
    }

    #endregion
}
