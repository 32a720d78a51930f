/*
 * Hands this HUD's save logo object to GameManager at Awake.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class SetHudSaveLogo : MonoBehaviour
{
    public GameObject saveLogo;

    private void Awake()
    {
        GameManager.Instance.saveLogo = saveLogo;
    }
}
