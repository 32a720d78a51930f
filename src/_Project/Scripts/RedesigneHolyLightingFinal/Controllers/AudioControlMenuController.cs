using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Rewired.UI.ControlMapper;
using UnityEngine.Events;

/// <summary>
/// Polls the UI selection and plays highlight and click feedbacks for the listed menu items.
/// </summary>
public class AudioControlMenuController : MonoBehaviour
{
    #region Classes 
    [Serializable] struct MenuItemFeedbacks
    {
        //Variable button & Feedbacks               
        public GameObject _button;
        public MMFeedbacks _highLightFeedbacks;
        public MMFeedbacks _clickFeedbacks;
    }
    #endregion

    #region Variables
    [SerializeField] [BoxGroup("Setting")] List<MenuItemFeedbacks> menuItemsList;    
    [SerializeField] [BoxGroup("Setting")] private float checkTime = 0.1f;
    GameObject _lastMenuItemSelected;

    MenuItemFeedbacks _lastMenuItemFeedbacks;

    UnityAction _lastClickListener;

    bool _isClickedItem;
    bool _isWorking;
    #endregion

    #region Work/Sleep
    [Button("TestWork", EButtonEnableMode.Always)]
    public void Work()
    {
        // Only one polling loop runs at a time; Sleep ends it after the current wait.
        if (!_isWorking) StartCoroutine(CheckAndPlay());
    }

    [Button("TestSleep", EButtonEnableMode.Always)]
    public void Sleep()
    {
        _isWorking = false;
    }
    #endregion

    IEnumerator CheckAndPlay()
    {
        _isWorking = true;
        Debug.Log("It's working");

        while (_isWorking)
        {
            // Realtime wait, so polling goes on when the time scale is 0.
            yield return new WaitForSecondsRealtime(checkTime);

            GameObject currentButtonSelected = EventSystem.current.currentSelectedGameObject;
            //Change Button but no than can happen
            if (currentButtonSelected)
                if (currentButtonSelected != _lastMenuItemSelected || !_lastMenuItemSelected)
                {
                    //If _lastMenuItemSelected has a custom button than remove action anityhting in the end                   
                    if(_lastMenuItemSelected && _lastMenuItemSelected.TryGetComponent(out CustomButton customButton) && _lastClickListener != null)
                        customButton.onClick.RemoveListener(_lastClickListener);

                    //Itention : Cut the loop if you don'y need, keep in mind that you need the last Button for highLight moment
                    foreach (var currentMenuItemFeedbacks in menuItemsList)
                    {
                        //Checker Name
                        if (currentButtonSelected.name.Contains(currentMenuItemFeedbacks._button.name))
                        {
                            //If not click than highLight
                            if (!_isClickedItem) currentMenuItemFeedbacks._highLightFeedbacks?.PlayFeedbacks();

                            //I know I am affraid too of the anonymous method in the core of an update loop not enought optimized in my case at least
                            _lastClickListener = () =>
                            {
                                //Feedbacks
                                currentMenuItemFeedbacks._clickFeedbacks?.PlayFeedbacks();
                                // Opens a short window in which the next selection change skips
                                // its highlight.
                                StartCoroutine(ClickEvent());
                            };

                            if (currentButtonSelected.TryGetComponent(out CustomButton currentCustomButton))
                                currentCustomButton.onClick.AddListener(_lastClickListener);
                            
                            _lastMenuItemFeedbacks = currentMenuItemFeedbacks;                            
                            break;
                        }
                    }

                    // Cleared on every selection change, so a click suppresses at most one
                    // highlight.
                    _isClickedItem = false;
                    _lastMenuItemSelected = currentButtonSelected;
                }                
        }

        //COROUTINE LIFE
        Debug.Log("It's sleeping");
    }

    /// <summary>
    /// The click flag lasts checkTime real seconds.
    /// </summary>
    IEnumerator ClickEvent()
    {
        _isClickedItem = true;
        yield return new WaitForSecondsRealtime(checkTime);
        _isClickedItem = false;
    }

}
