/*
 * Pages through menuList with the MapPageUp and MapPageDown buttons, wrapping at both ends. Each
 * step hides the current page, plays its exit feedback, then shows the next page and plays its
 * enter feedback. Paging is ignored in WorldMap mode and when no page is active.
 */
using System.Linq;
using MoreMountains.Feedbacks;
using Rewired;
using UnityEngine;

public class MenuController : MonoBehaviour
{
    private bool detectionCDActive;
    [HideInInspector]
    public int actualPosition = 1;
    public MenuListItem[] menuList;
    public TestMapScript testMapScript;
    private int playerID = 0;
    private Player player;

    /// <summary>
    /// Holds one menu page with the feedbacks played when it is shown and when it is hidden.
    /// </summary>
    [System.Serializable]
    public struct MenuListItem
    {
        public GameObject gameObj;
        public MMFeedbacks enterFeedbacks;
        public MMFeedbacks exitFeedbacks;
    }

    private void Start()
    {
        player = ReInput.players.GetPlayer(playerID);

    }

    private void OnEnable()
    {
        actualPosition = 1;
    }

    // Update is called once per frame
    void Update()
    {
        if (testMapScript._currentMode == TestMapScript.ViewMode.WorldMap)
        {
            return;
        }



        if (player.GetButtonDown("MapPageUp"))
        {
            // No page changes while every page object is inactive.
            if (menuList.Any(item => item.gameObj.activeSelf))
            {
                GoToPreviousMenu();
            }
        }

        if (player.GetButtonDown("MapPageDown"))
        {
            if (menuList.Any(item => item.gameObj.activeSelf))
            {
                GoToNextMenu();
            }
        }
    }

    /// <summary>
    /// Steps back one page, or wraps from the first to the last page. For example, with three pages
    /// at index 0, the new index is 2.
    /// </summary>
    public void GoToPreviousMenu()
    {
        if (actualPosition != 0)
        {
            menuList[actualPosition].gameObj.SetActive(false);
            menuList[actualPosition].exitFeedbacks?.PlayFeedbacks();

            actualPosition -= 1;
            menuList[actualPosition].gameObj.SetActive(true);
            menuList[actualPosition].enterFeedbacks?.PlayFeedbacks();
        }
        else
        {
            menuList[actualPosition].gameObj.SetActive(false);
            menuList[actualPosition].exitFeedbacks?.PlayFeedbacks();


            actualPosition = menuList.Length - 1;
            menuList[actualPosition].gameObj.SetActive(true);
            menuList[actualPosition].enterFeedbacks?.PlayFeedbacks();
        }
    }

    /// <summary>
    /// Steps forward one page, or wraps from the last page to index 0. For example, with three
    /// pages at index 2, the new index is 0.
    /// </summary>
    public void GoToNextMenu()
    {
        if (actualPosition + 1 < menuList.Length)
        {
            menuList[actualPosition].gameObj.SetActive(false);
            menuList[actualPosition].exitFeedbacks?.PlayFeedbacks();

            actualPosition += 1;
            menuList[actualPosition].gameObj.SetActive(true);
            menuList[actualPosition].enterFeedbacks?.PlayFeedbacks();
        }
        else
        {
            menuList[actualPosition].gameObj.SetActive(false);
            menuList[actualPosition].exitFeedbacks?.PlayFeedbacks();

            actualPosition = 0;
            menuList[0].gameObj.SetActive(true);
            menuList[actualPosition].enterFeedbacks?.PlayFeedbacks();
        }
    }
}
