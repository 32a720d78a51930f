/*
 * Applies the player's saved frame-rate choice at startup, using a stored index into
 * GraphicOptionsController.FPSList once the save system reports it is initialized.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class ForceUserFrameRate : MonoBehaviour
{
    /// <summary>
    /// Hosted by GameManager, so the wait outlives this object.
    /// </summary>
    private void Awake() => GameManager.Instance.StartCoroutine(SetFpsRate());

    private static IEnumerator SetFpsRate()
    {
        yield return new WaitUntil(() => ESAsync.Initialized);
        var index = ESAsync.LoadGlobal("FPSIndex", GraphicOptionsController.FPSList.Count - 1);
        Application.targetFrameRate = GraphicOptionsController.FPSList[index];
    }
}
