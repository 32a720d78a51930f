/*
 * Shows world-map zone buttons as an overlay opened by TestMapScript. On enable it unlocks only
 * discovered zones and selects one; HighlightZone shows a zone's localized name; pressing a zone
 * moves the map to that zone and hands control back through CloseWorldMap.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class TestWorldMapScript : MonoBehaviour
{

    public WorldZone[] worldMapZones;
    public TextMeshProUGUI zoneText;
    public TestMapScript testMapScript;
    public GameObject mapZoomObject;

    /// <summary>
    /// Set only by HighlightZone. While it is -1, OnEnable selects the zone of the current scene
    /// instead.
    /// </summary>
    private int _lastHighlighted = -1;

    void OnEnable()
    {
        for (int i = 0; i < worldMapZones.Length; i++)
        {
            if(_lastHighlighted == -1 && worldMapZones[i].zone.ToString() == GameManager.Instance.CurrentSceneConfig.worldMapZoneName)
            {
                FocusWorldZone(i);
            }
            // A button stays selectable only if its "WorldZoneDiscovered" key is saved as true.
            worldMapZones[i].zoneBTN.GetComponent<Selectable>().enabled = ESAsync.Load<bool>("WorldZoneDiscovered" + worldMapZones[i].zone.ToString(), false);
        }
        if (_lastHighlighted != -1)
            FocusWorldZone(_lastHighlighted);
    }

    public void HighlightZone(int index)
    {
        zoneText.text = Fungus.Localization.GetLocalizedString("ZONE."+worldMapZones[index].zone.ToString());
        _lastHighlighted = index;
    }


    public void OnPressedZone(int index)
    {
        StartCoroutine(OnPressedZoneCoroutine(index));
    }

    IEnumerator OnPressedZoneCoroutine(int index)
    {
        // Places the zone's reference point at the parent's origin, then locks every button before
        // the overlay closes one frame later.
        testMapScript.transform.localPosition = -worldMapZones[index].zoneRef.transform.localPosition;
        mapZoomObject.transform.localScale = new Vector3(0.05f, 0.05f, 1);
        for (int i = 0; i < worldMapZones.Length; i++)
        {
            worldMapZones[i].zoneBTN.GetComponent<Selectable>().enabled = false;
        }
        yield return null;
        testMapScript.CloseWorldMap();
    }

    public void FocusWorldZone(int index)
    {
        StartCoroutine(FocusBaseMenuCoroutine(index));
    }

    /// <summary>
    /// Clearing first makes the EventSystem treat the button as newly selected.
    /// </summary>
    IEnumerator FocusBaseMenuCoroutine(int index)
    {
        // Remove current selected object
        EventSystem.current.SetSelectedGameObject(null);
        // Select the zone button
        EventSystem.current.SetSelectedGameObject(worldMapZones[index].zoneBTN);
        yield return null;
    }
}

/// <summary>
/// One zone: its button, its enum (used for the save key and the localization key) and the map
/// object to centre on.
/// </summary>
[System.Serializable]
public class WorldZone
{
    public GameObject zoneBTN;
    public ZonesEnums zone;
    public GameObject zoneRef;
}
