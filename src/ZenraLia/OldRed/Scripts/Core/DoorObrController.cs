using UnityEngine;

/// <summary>
/// Puerta con un collider que da paso a la conversación de su Flowchart hijo.
/// </summary>
public class DoorObrController : MonoBehaviour
{
    public void desactivateCollider()
    {
        foreach (var doorCollider in GetComponents<Collider2D>())
            doorCollider.enabled = false;
    }
}
