/*
 * Shows the current zone and scene as a typed-out caption when the scene starts. After a short
 * delay, Start finds the MapPivotScript under the map's current scene sprite. It takes the names
 * from that pivot, or from inspector overrides, and stores them in fields. zoneTextCoroutine then
 * reads those fields and types "zone - scene" into the TextMeshPro label one letter at a time.
 * Finally it sets the animator's status and deactivates the label.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class ZoneInfoTextScript : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI textTMP;

    [SerializeField]
    private TestMapScript _testMapScript;

    private String zoneName;
    private String sceneName;

    private MapPivotScript _mapPivotScript;

    [SerializeField]
    private float timeBetweenLetters;
    [SerializeField]
    private float timeBeforeShowingText;
    [SerializeField]
    private float timeAfterTextShows;

    [SerializeField]
    private bool useThisText;

    [SerializeField]
    private String useThisZone;
    [SerializeField]
    private String useThisScene;

    [SerializeField]
    private Animator _animator;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(0.1f);
        _mapPivotScript = _testMapScript.actualSceneSprite.gameObject.GetComponentInChildren<MapPivotScript>();
        if (_mapPivotScript && textTMP)
        {
            // Both pivot names must be non-empty or nothing is shown, even when useThisText would
            // supply its own strings.
            if (_mapPivotScript.zoneName.Length > 0 && _mapPivotScript.sceneName.Length > 0)
            {
                // With useThisText set, the inspector strings replace the pivot's names, but the
                // pivot still decides whether the caption runs at all.
                if (!useThisText)
                {
                    zoneName = _mapPivotScript.zoneName;
                    sceneName = _mapPivotScript.sceneName;
                }
                else
                {
                    zoneName = useThisZone;
                    sceneName = useThisScene;
                }
                StartCoroutine(zoneTextCoroutine());
            }
        }
    }

    IEnumerator zoneTextCoroutine()
    {
        textTMP.gameObject.SetActive(true);
        yield return new WaitForSeconds(timeBeforeShowingText);

        String intermedio = " - ";

        for (int i = 0; i < zoneName.Length; i++)
        {
            // Letters are appended rather than assigned, so any text already in the label stays in
            // front of the caption.
            textTMP.text += zoneName[i];
            yield return new WaitForSeconds(timeBetweenLetters);
        }
        for (int i = 0; i < intermedio.Length; i++)
        {
            textTMP.text += intermedio[i];
            // Separator characters wait twice as long; for example, 0.05 s per letter gives 0.1 s
            // per separator character.
            yield return new WaitForSeconds(timeBetweenLetters * 2);
        }
        for (int i = 0; i < sceneName.Length; i++)
        {
            textTMP.text += sceneName[i];
            yield return new WaitForSeconds(timeBetweenLetters);
        }
        yield return new WaitForSeconds(timeAfterTextShows);

        // The label is deactivated 2 s after this status change.
        _animator.SetInteger("status", 1);

        yield return new WaitForSeconds(2);
        textTMP.gameObject.SetActive(false);
    }

}
