/*
 * Moves the two halves of a spear wave apart horizontally at a fixed speed each frame, and
 * destroys the whole object once its lifetime ends.
 */
using UnityEngine;

public class KingCopyBossSpearWave : MonoBehaviour
{
    [SerializeField]
    private float speed;

    [SerializeField]
    private float lifeTime;

    [SerializeField]
    private Transform leftWave;
    
    [SerializeField]
    private Transform rightWave;

    private void Start()
    {
        Destroy(gameObject, lifeTime);
    }

    private void Update()
    {
        // Frame-rate independent step: speed is in units per second.
        var direction = Vector3.right * (speed * Time.deltaTime);
        leftWave.position -= direction;
        rightWave.position += direction;
    }
}
