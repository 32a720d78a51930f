/*
 * Shows the zone and scene name for the map pivot nearest the map center. Start collects every
 * MapPivotScript, including inactive ones. In a scene flagged sceneWithoutMap, it writes the
 * assigned pivot's names once and Update does nothing. Otherwise, every frame it finds the active,
 * mapped pivot whose collider is closest to the center, and it only updates the text and plays
 * feedback when that pivot changes.
 */
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;


public class MapWhereAreYou : MonoBehaviour
{
    private MapPivotScript[] pivotList;
    [SerializeField]
    private GameObject center;
    [SerializeField]
    private TMP_Text zoneText;
    [SerializeField]
    private TMP_Text sceneText;
    [SerializeField]
    private MMFeedbacks changeClosestFeedbacks;

    private int actualClosestIndex;
    /// <summary>
    /// This stops the change feedback from playing when the text is first filled in. It is set only
    /// in Start, so enabling the object again does not reset it.
    /// </summary>
    private bool firstEnter;

    public bool sceneWithoutMap;
    [ShowIf("sceneWithoutMap")]
    public MapPivotScript mapPivot;

    private void Start()
    {
        firstEnter = true;
        // Starting at −1 makes the first Update always write the text.
        actualClosestIndex = -1;
        pivotList = FindObjectsOfType<MapPivotScript>(true);
        if (sceneWithoutMap)
        {
            zoneText.text = mapPivot.zoneName;
            sceneText.text = mapPivot.sceneName;            
        }
    }

    private void Update()
    {
        if (sceneWithoutMap)
        {
            return;
        }

        float minDistance = Mathf.Infinity;
        // If no pivot qualifies, index 0 is shown anyway.
        int closestIndex = 0;
        for (int i = 0; i < pivotList.Length; i++)
        {
            if (pivotList[i].gameObject.activeSelf && !pivotList[i].sceneWithoutMap)
            {
                // Distance is measured to the nearest point on the pivot's collider, so a center
                // inside a large area counts as distance 0.
                var distance = Vector2.Distance(pivotList[i].col.ClosestPoint(center.transform.position), center.transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestIndex = i;
                }    
            }            
        }

        if (actualClosestIndex != closestIndex)
        {
            zoneText.text = pivotList[closestIndex].zoneName;
            sceneText.text = pivotList[closestIndex].sceneName;
            actualClosestIndex = closestIndex;
            if (!firstEnter)
            {
                changeClosestFeedbacks?.PlayFeedbacks();
            }
            else
            {
                firstEnter = false;
            }
        }
    }
}
