/*
 * A bouncing missile. On its first impact that finds a surface, it spawns a wave prefab at the hit
 * point, rotated to match the surface normal, and copies its soul container link onto the wave.
 * Later impacts still run the base behaviour but spawn no more waves.
 */
using UnityEngine;

public class SickleGhostProjectileController : BouncingMissileController {
    [SerializeField] private GameObject wavePrefab;

    /// <summary>
    /// Read in Impact when the missile body is inside the hit collider, so it must be set after
    /// spawning; the sickle ghost does this.
    /// </summary>
    private IController _enemy;

    public IController Enemy {
        get => _enemy;
        set => _enemy = value;
    }

    private bool _instantiated;

    public override void Impact(Collision2D collision) {
        base.Impact(collision);
        if (_instantiated)
            return;
        
        var point = GetCentroid(collision.contacts);
        
        RaycastHit2D hit;
        var dist = point - _rigidbody2D.position;
        // When the body's position lies inside the collider, the ray direction runs from the owner
        // enemy toward the contact centroid rather than from the body. The ray length is the
        // distance to the centroid plus 1.
        if (collision.collider.OverlapPoint(_rigidbody2D.position)) {
            hit = Physics2D.Raycast(_rigidbody2D.position, point - (Vector2)_enemy.transform.position, dist.magnitude + 1.0f, (int)ImpactLayers);
        } else {
            hit = Physics2D.Raycast(_rigidbody2D.position, point - _rigidbody2D.position, dist.magnitude + 1.0f, (int)ImpactLayers);
        }
        
        // A miss returns before _instantiated is set, so a later impact can still spawn the wave.
        if (hit.transform == null)
            return;
        
        // The angle is measured from up to the normal. A floor normal (0,1) gives 0°, and a wall
        // normal (1,0) gives -90°, so the wave's up axis follows the surface.
        var angle = Vector2.SignedAngle(Vector2.up, hit.normal);
        var wave = Instantiate(wavePrefab, hit.point, Quaternion.AngleAxis(angle, Vector3.forward));

        if (TryGetComponent(out CharacterSoulContainerExtension soulContainerExtension) && soulContainerExtension.SoulContainer != null) {
            var newSoulContainerExtension = wave.AddComponent<CharacterSoulContainerExtension>();
            newSoulContainerExtension.SoulContainer = soulContainerExtension.SoulContainer;
        }
        
        _instantiated = true;
    }
}
