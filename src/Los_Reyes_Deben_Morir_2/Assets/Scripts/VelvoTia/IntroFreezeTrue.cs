/*
 * Raises GameManager's introFreeze flag at Start; nothing here clears it.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;

public class IntroFreezeTrue : MonoBehaviour
{
    private void Start()
    {
        GameManager.Instance.introFreeze = true;
    }
}
