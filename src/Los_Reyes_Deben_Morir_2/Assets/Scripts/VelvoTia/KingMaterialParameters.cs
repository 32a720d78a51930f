/*
 * On each enable, waits one frame, then applies the level's UltimateUniversalMaterialParameters to
 * this object, but only if LevelManager carries that component with kingOverride on.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class KingMaterialParameters : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(Apply());
    }

    IEnumerator Apply()
    {
        yield return null;
        
        if (LevelManager.Instance.TryGetComponent(out UltimateUniversalMaterialParameters parameters) && parameters.kingOverride)
        {
            parameters.ApplyPropertiesTo(this.gameObject);
        }
    }
}
