/*
 * Marks two feint points on either side of an enemy collider. Awake falls back to this object's
 * own Collider2D when none is assigned, and the editor gizmo draws both points while the object is
 * selected.
 */
using UnityEngine;

public class KatanaFeintPosition : MonoBehaviour
{
    [SerializeField] private float xOffset;
    [SerializeField] private Collider2D enemyCollider;
    public float XOffset => xOffset;

    public Collider2D Collider
    {
        get => enemyCollider;
        set => enemyCollider = value;
    }

    private void Awake()
    {
        if (enemyCollider == null)
        {
            enemyCollider = GetComponent<Collider2D>();
        }
    }

    private void OnDrawGizmosSelected()
    {
        Collider2D col = enemyCollider == null ? GetComponent<Collider2D>() : enemyCollider;
        Gizmos.color = Color.yellow;
        // The right point's x is center.x + extents.x + xOffset. For example, center 0, extents 1
        // and offset 0.5 give 1.5 here and -1.5 on the next line.
        Gizmos.DrawSphere(col.bounds.center + new Vector3(col.bounds.extents.x + xOffset, 0), 0.2f);
        Gizmos.DrawSphere(col.bounds.center - new Vector3(col.bounds.extents.x + xOffset, 0), 0.2f);
    }
}
