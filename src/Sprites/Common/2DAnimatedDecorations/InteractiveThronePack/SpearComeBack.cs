/*
 * When callMethod is called, a coroutine waits _timeHidding seconds, sets the spear Animator's
 * "status" to 1 and calls ResetEndReached on the moving platform, then after another
 * _timeAppearance seconds sets "status" back to 0.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class SpearComeBack : MonoBehaviour
{
    [SerializeField]public MovingPlatform _movingPlatform;
    [Header("Reference Animator")] 
    public Animator animSpear;

    public float _timeHidding;
    public float _timeAppearance;

    public void callMethod()
    {
        StartCoroutine(CombeBack());
    }

    private IEnumerator CombeBack()
    {
        yield return new WaitForSeconds(_timeHidding);
        animSpear.SetInteger("status",1);
        _movingPlatform.ResetEndReached();
        yield return new WaitForSeconds(_timeAppearance);
        animSpear.SetInteger("status",0);
    }
}
