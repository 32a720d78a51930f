/*
 * Spawns a floor-fire prefab at the first contact point of a collision with a matching layer,
 * rotated so its up axis follows the contact normal.
 */
using UnityEngine;

public class BlackDragonFloorFire : MonoBehaviour
{
    [SerializeField] private LayerMask collisionsLayers;

    [SerializeField] private GameObject floorFirePrefab;
    

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (!collisionsLayers.Match(other.collider))
            return;

        var rot = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.up, other.contacts[0].normal), Vector3.forward);
        Instantiate(floorFirePrefab, other.contacts[0].point, rot);
    }
}
