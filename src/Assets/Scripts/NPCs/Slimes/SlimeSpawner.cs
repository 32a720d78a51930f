/*
 * Throws a slime from the owning Character. generateSlime picks the prefab for the facing
 * direction and spawns it at a random offset near this object. It then pushes the slime up by
 * jumpHeight and sideways by throwSpeed toward the side the character faces.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class SlimeSpawner : MonoBehaviour
{
    public float throwSpeed = 30;
    public float jumpHeight = 15;

    private Character _character;

    public GameObject throwingSlimeRight;
    public GameObject throwingSlimeLeft;

    public void Awake()
    {
        // Needs a Character on the same GameObject; generateSlime reads it and must not be called
        // before Awake.
        _character = GetComponent<Character>();
    }

    public void generateSlime()
    {
        // x falls between -2 and 4 and y between 1 and 3. The x range is not mirrored when facing
        // left.
        var overlapOffset = new Vector3(Random.Range(-2f, 4f), Random.Range(1f, 3f), 0);
        var rockInstance = Instantiate(_character.IsFacingRight ? throwingSlimeRight : throwingSlimeLeft,
            transform.position + overlapOffset, Quaternion.identity);
        var corgiComponent = rockInstance.GetComponent<CorgiController>();
        corgiComponent.AddVerticalForce(jumpHeight);
        corgiComponent.AddHorizontalForce(_character.IsFacingRight ? throwSpeed : -throwSpeed);
    }
}
