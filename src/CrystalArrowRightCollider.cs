using UnityEngine;

/// <summary>
/// Sets isOnStay on a trigger enter and clears it on any exit, so it reflects only the latest
/// event.
/// </summary>
public class CrystalArrowRightCollider : MonoBehaviour
{
    [HideInInspector]
    public bool isOnStay;
    private void OnTriggerEnter2D(Collider2D other)
    {
        isOnStay = true;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        isOnStay = false;
    }
}
