/*
 * Holds Inspector-assigned feedback and projectile prefab references for a mecha cannon.
 */
using UnityEngine;
using MoreMountains.Feedbacks;

public class MechaCannonReferences : MonoBehaviour
{
    [Header("Feedbacks")]
    public MMFeedbacks warning;
    public MMFeedbacks attack;
    public MMFeedbacks attackSplitProjectiles;

    [Header("Prefabs")]
    public GameObject projectilePrefab;
}
