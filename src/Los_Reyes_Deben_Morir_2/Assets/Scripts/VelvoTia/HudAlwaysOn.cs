/*
 * Sets the sibling Animator's Show flag once on Awake so the HUD stays visible.
 */
using UnityEngine;

public class HudAlwaysOn : MonoBehaviour
{
    private Animator _hud;

    private void Awake()
    {
        _hud = GetComponent<Animator>();
        _hud.SetBool("Show",true);
    }
}
