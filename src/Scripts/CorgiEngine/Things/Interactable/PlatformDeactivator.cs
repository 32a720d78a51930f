/*
 * Deactivates its GameObject at Awake when visibleOnPC is cleared, whatever platform it runs on.
 */
using UnityEngine;

public class PlatformDeactivator : MonoBehaviour
{
    /// <summary>
    /// Every flag defaults to true, which leaves the object active.
    /// </summary>
    [SerializeField] private bool visibleOnPC = true;
    [SerializeField] private bool visibleOnPS5 = true;
    [SerializeField] private bool visibleOnPS4 = true;
    [SerializeField] private bool visibleOnXBSeries = true;
    [SerializeField] private bool visibleOnXBOne = true;
    [SerializeField] private bool visibleOnSwitch = true;

    private void Awake()
    {
        if (!visibleOnPC)
            gameObject.SetActive(false);
    }
}
