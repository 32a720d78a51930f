/*
 * Runs a quest menu with two input modes: stepping a selection through a sorted list of quest
 * entries, or scrolling the selected quest's stage description. Start builds one QuestItem per
 * quest from QuestManager, filters and sorts them, selects the first entry, and starts two
 * coroutines that step the selection while the axis is held. Each frame, Update switches modes on
 * button presses, keeps the selected entry inside the viewport and scrolls the description.
 * Disabling the menu stops the coroutines and resets scrolling; re-enabling it re-sorts the
 * entries and restarts the coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestListMenuHUD : MonoBehaviour
{
    [Header("Quest List References")]
    [SerializeField] private QuestItem itemPrefab;
    [SerializeField] private RectTransform listViewport;
    [SerializeField] private RectTransform listContent;
    [SerializeField] private RectTransform listScrollUpImage;
    [SerializeField] private RectTransform listScrollDownImage;
    [SerializeField] private float scrollSpeed = 1000f;
    
    [Header("Description References")]
    [SerializeField] private RectTransform descriptionViewport;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private RectTransform descriptionScrollUpImage;
    [SerializeField] private RectTransform descriptionScrollDownImage;
    [SerializeField] private float descriptionScrollSpeed = 500f;
    
    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks listScrollFeedbacks;
    [SerializeField] private MMFeedbacks openDescriptionFeedbacks;
    [SerializeField] private MMFeedbacks closeDescriptionFeedbacks;
    [SerializeField] private MMFeedbacks listDescriptionScrollFeedbacks;
    
    private Player _player;
    private readonly List<QuestItem> _allItems = new List<QuestItem>();
    /// <summary>
    /// Index of the last sorted entry whose quest is started or completed. SetSelected rejects
    /// anything above it, and at -1 it rejects every index.
    /// </summary>
    private int _maxIndex = -1;
    /// <summary>
    /// -1 means nothing is selected yet; SetSelected uses this to skip the scroll feedback on the
    /// first selection.
    /// </summary>
    private int _currentIndex = -1;
    private QuestItem _currentSelected;
    private bool _scrollInList = true;
    private float _initialDescriptionY;
    private float _maxDescriptionY;
    /// <summary>
    /// On first activation OnEnable runs before Start, so this flag stops OnEnable from selecting
    /// and starting coroutines before FillList has built the list.
    /// </summary>
    private bool _firstStart = true;
    private Coroutine _scrollDownCoroutine;
    private Coroutine _scrollUpCoroutine;
    
    
    
    
    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);
        
        FillList();
        CheckQuestsStage();
        SelectFirst();
        _scrollDownCoroutine = StartCoroutine(ScrollDownCoroutine());
        _scrollUpCoroutine = StartCoroutine(ScrollUpCoroutine());
        _firstStart = false;
    }

    private void OnEnable()
    {
        if (!_firstStart)
        {
            _scrollInList = true;
            CheckQuestsStage();
            SelectFirst();
            _scrollDownCoroutine = StartCoroutine(ScrollDownCoroutine());
            _scrollUpCoroutine = StartCoroutine(ScrollUpCoroutine());
        }
    }

    private void OnDisable()
    {
        if (_scrollDownCoroutine != null)
        {
            StopCoroutine(_scrollDownCoroutine);
        }
        if (_scrollUpCoroutine!= null)
        {
            StopCoroutine(_scrollUpCoroutine);
        }
        // Returning the list to its top and reselecting the first entry makes the menu reopen at
        // the start.
        listContent.anchoredPosition = Vector2.zero;
        SelectFirst();
        listDescriptionScrollFeedbacks?.StopFeedbacks();
    }

    private void Update()
    {
        SwitchScroll();
        AutoMoveScroll();
        DescriptionScroll();
    }
    
    
    
    
    private void FillList()
    {
        // Called once from Start. Each item is parented to listContent so the layout stacks the
        // items, and Quest is assigned after Instantiate returns.
        foreach (Quest quest in PersistentSingleton<QuestManager>.Instance.QuestList)
        {
            var questItem = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity, listContent);
            questItem.Quest = quest;
            _allItems.Add(questItem);
        }
    }

    private IEnumerator ScrollDownCoroutine()
    {
        do
        {
            // Repeat pattern: one step on press, then a hold of about 0.3 s, then a step every 0.1
            // s while the axis stays past the threshold. Held for 1 s, this gives the first step
            // plus roughly eight more. Releasing early returns to waiting.
            yield return new WaitUntil(() => _player != null && ScrollDownConditions());
            SetSelected(_currentIndex + 1);
            // f grows by the frame's unscaled time divided by 0.3, so the hold lasts about 0.3 s
            // even when timeScale is zero.
            for (float f = 0f; f <= 1f; f += Time.unscaledDeltaTime / 0.3f)
            {
                yield return null;
                if (!ScrollDownConditions())
                {
                    break;
                }
            }
            while (ScrollDownConditions())
            {
                SetSelected(_currentIndex + 1);
                yield return new WaitForSecondsRealtime(0.1f);
            }
        } while (isActiveAndEnabled);
    }
    
    /// <summary>
    /// A negative axis value past the threshold scrolls down. Keyboard and mouse use 0.1 instead of
    /// 0.5, so a smaller deflection counts.
    /// </summary>
    private bool ScrollDownConditions()
    {
        float threshold = -0.5f;
        var controllerType = ReInput.controllers.GetLastActiveControllerType();
        if (controllerType.Equals(ControllerType.Keyboard) || controllerType.Equals(ControllerType.Mouse))
        {
            threshold = -0.1f;
        }
        return _player.GetAxis(15) < threshold;
    }
    
    private IEnumerator ScrollUpCoroutine()
    {
        do
        {
            yield return new WaitUntil(() => _player != null && ScrollUpConditions());
            SetSelected(_currentIndex - 1);
            for (float f = 0f; f <= 1f; f += Time.unscaledDeltaTime / 0.3f)
            {
                yield return null;
                if (!ScrollUpConditions())
                {
                    break;
                }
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
        float threshold = 0.5f;
        var controllerType = ReInput.controllers.GetLastActiveControllerType();
        if (controllerType.Equals(ControllerType.Keyboard) || controllerType.Equals(ControllerType.Mouse))
        {
            threshold = 0.1f;
        }
        return _player.GetAxis(15) > threshold;
    }
    
    private void SwitchScroll()
    {
        // Entering description mode stops both list coroutines so the shared axis only moves the
        // description; the else-if allows one switch per frame.
        if (_scrollInList && _player.GetButtonDown(16))
        {
            _scrollInList = false;
            if (_scrollDownCoroutine != null)
            {
                StopCoroutine(_scrollDownCoroutine);
            }
            if (_scrollUpCoroutine!= null)
            {
                StopCoroutine(_scrollUpCoroutine);
            }
            openDescriptionFeedbacks?.PlayFeedbacks();
        } 
        else if (!_scrollInList && _player.GetButtonDown(17))
        {
            _scrollInList = true;
            _scrollDownCoroutine = StartCoroutine(ScrollDownCoroutine());
            _scrollUpCoroutine = StartCoroutine(ScrollUpCoroutine());
            closeDescriptionFeedbacks?.PlayFeedbacks();
            listDescriptionScrollFeedbacks?.StopFeedbacks();
        }
    }

    private void AutoMoveScroll()
    {
        if (!_currentSelected)
        {
            return;
        }
        
        float step = 0f;
       
        // Viewport
        var viewportCorners = new Vector3[4];
        listViewport.GetWorldCorners(viewportCorners);
        
        // Selected
        var childCorners = new Vector3[4];
        _currentSelected.RTransform.GetWorldCorners(childCorners);
        
        // World corner 0 is bottom-left and corner 1 is top-left. If the item's bottom is below
        // the viewport's bottom, the step is positive and lifts the content; e.g. viewport bottom
        // 100 and item bottom 80 give a step of 20. If the item's top is above the viewport's top,
        // the step is negative.
        if (viewportCorners[0].y > childCorners[0].y)
        {
            step = viewportCorners[0].y - childCorners[0].y;
        }
        else if (viewportCorners[1].y < childCorners[1].y)
        {
            step = viewportCorners[1].y - childCorners[1].y;
        }
        
        Vector2 position = listContent.position + Vector3.up * step;
        // Velocity restarts at zero every frame, so no momentum carries over between frames.
        // scrollSpeed caps the speed, and unscaled time keeps the content moving while timeScale
        // is zero.
        var velocity = Vector2.zero;
        listContent.position = Vector2.SmoothDamp(listContent.position, position, ref velocity, 0f, scrollSpeed, Time.unscaledDeltaTime);

        var contentCorners = new Vector3[4];
        listContent.GetWorldCorners(contentCorners);
        
        // The up arrow shows while content extends above the viewport, and the down arrow while it
        // extends below.
        listScrollUpImage.gameObject.SetActive(viewportCorners[1].y < contentCorners[1].y);
        listScrollDownImage.gameObject.SetActive(viewportCorners[0].y > contentCorners[0].y);
    }

    private void ResetDescriptionScroll()
    {
        ((RectTransform) descriptionText.transform).anchoredPosition = Vector2.zero;
        // Forces a layout update so the corners read below reflect the new text and its reset
        // position.
        Canvas.ForceUpdateCanvases();
       
        var viewportCorners = new Vector3[4];
        descriptionViewport.GetWorldCorners(viewportCorners);
        
        var descriptionCorners = new Vector3[4];
        ((RectTransform) descriptionText.transform).GetWorldCorners(descriptionCorners);
        
        // The text top plus how far the text bottom hangs below the viewport bottom, never less
        // than the starting top. For example, top 500, text bottom 40 and viewport bottom 100 give
        // 560; text that fits gives 500 and cannot scroll.
        _maxDescriptionY = Mathf.Max(descriptionCorners[1].y, descriptionCorners[1].y + (viewportCorners[0].y - descriptionCorners[0].y));
        _initialDescriptionY = descriptionCorners[1].y;
    }
    
    private void DescriptionScroll()
    {
        if (!_scrollInList)
        {
            var stickPosition = _player.GetAxis(15);
            // Past a 0.3 dead zone, a negative axis raises the text toward _maxDescriptionY and a
            // positive one lowers it back to _initialDescriptionY. Both move at
            // descriptionScrollSpeed scaled by how far the stick is pushed.
            if (stickPosition < -0.3f)
            {
                var target = (Vector2) descriptionText.transform.position;
                target.y = _maxDescriptionY;
                descriptionText.transform.position =
                    Vector2.MoveTowards(descriptionText.transform.position, target,
                        descriptionScrollSpeed * -stickPosition * Time.unscaledDeltaTime);
                
                if (listDescriptionScrollFeedbacks && !listDescriptionScrollFeedbacks.IsPlaying)
                {
                    listDescriptionScrollFeedbacks?.PlayFeedbacks();
                }
            } 
            else if (stickPosition > 0.3f)
            {
                var target = (Vector2) descriptionText.transform.position;
                target.y = _initialDescriptionY;
                descriptionText.transform.position =
                    Vector2.MoveTowards(descriptionText.transform.position, target,
                        descriptionScrollSpeed * stickPosition * Time.unscaledDeltaTime);
                
                if (listDescriptionScrollFeedbacks && !listDescriptionScrollFeedbacks.IsPlaying)
                {
                    listDescriptionScrollFeedbacks?.PlayFeedbacks();
                }
            }
            else
            {
                listDescriptionScrollFeedbacks?.StopFeedbacks();
            }
        }

        descriptionScrollUpImage.gameObject.SetActive(descriptionText.transform.position.y > _initialDescriptionY);
        descriptionScrollDownImage.gameObject.SetActive(descriptionText.transform.position.y < _maxDescriptionY);
    }
    
    private void SelectFirst()
    {
        // Clearing the index lets SetSelected(0) pass the same-index check and skip the scroll
        // feedback; the previous entry is still deselected through _currentSelected.
        _currentIndex = -1;
        SetSelected(0);
    }
    
    private void SetSelected(int index)
    {
        // Repeated, negative and out-of-range indices are ignored, so holding the axis at either
        // end of the list does nothing.
        if (index == _currentIndex || index < 0 || index > _maxIndex)
        {
            return;
        }
        if (_currentIndex != -1)
        {
            listScrollFeedbacks?.PlayFeedbacks();
        }

        if (_currentSelected)
        {
            _currentSelected.SetSelected(false);
        }
        _currentIndex = index;
        _currentSelected = _allItems[_currentIndex];
        
        if (_currentSelected)
        {
            _currentSelected.SetSelected(true);

            if (descriptionText)
            {
                StringBuilder stringBuilder = new StringBuilder();
                // Stages are written from the current one down to index 1, so stage 0 never
                // appears and a quest at stage 0 gets empty text. Older stages are dimmed, and a
                // sprite line separates consecutive stages; e.g. stage 3 yields 3, separator, 2,
                // separator, 1.
                for (int i = _currentSelected.Quest.CurrentStageIndex; i > 0; i--)
                {
                    if (i == _currentSelected.Quest.CurrentStageIndex)
                    {
                        var totalKillsWithKatana = -1;

                        // Only for Quest31 at stage 1 with its save key present, a saved kill
                        // count is appended to the current stage as "count/43".
                        if (_currentSelected.Quest.Id == QuestManager.QuestId.Quest31 && _currentSelected.Quest.CurrentStageIndex == 1 && ESAsync.KeyExists("Quest.Quest31"))
                        {
                            totalKillsWithKatana = ESAsync.Load("KillsWithKatana", 0);
                        }
                        stringBuilder.AppendLine("<align=\"left\">" + _currentSelected.Quest.Stages[i].Description + (totalKillsWithKatana != -1 ? " " + totalKillsWithKatana + "/43" : ""));
                    }
                    else
                    {
                        stringBuilder.AppendLine("<align=\"left\"><alpha=#4D>" + _currentSelected.Quest.Stages[i].Description);
                    }

                    if (i > 1)
                    {
                        stringBuilder.AppendLine("<align=\"center\"><sprite index=0>");
                    }
                }
                
                descriptionText.text = stringBuilder.ToString();
            }
        }
        else
        {
            if (descriptionText)
            {
                descriptionText.text = string.Empty;
            }
        }
        
        // The description changed, so its scroll limits are recomputed and the text returns to the
        // top.
        ResetDescriptionScroll();
    }
    
    private void CheckQuestsStage()
    {
        foreach (QuestItem item in _allItems)
        {
            // Only started quests are shown, and sorting then puts them first via
            // QuestItem.CompareTo.
            item.ShowInList(item.Quest.Started);   
        }
        
        _allItems.Sort();

        for (int i = 0; i < _allItems.Count; i++)
        {
            // Sibling order is set to match _allItems, so the layout shows entries in the order
            // SetSelected indexes them.
            _allItems[i].RTransform.SetSiblingIndex(i);
            if (_allItems[i].Quest.Started || _allItems[i].Quest.Completed)
            {
                _maxIndex = i;
            }
        }
    }
}
