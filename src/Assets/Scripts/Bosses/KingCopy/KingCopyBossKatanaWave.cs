/*
 * Moves the two halves of a katana wave apart vertically at a fixed speed each frame, and destroys
 * the whole object once its lifetime ends.
 */
using UnityEngine;

public class KingCopyBossKatanaWave : MonoBehaviour
{
    [SerializeField]
    private float speed;

    [SerializeField]
    private float lifeTime;

    [SerializeField]
    private Transform topWave;
    
    [SerializeField]
    private Transform botWave;

    private void Start()
    {
        Destroy(gameObject, lifeTime);
    }

    private void Update()
    {
        var direction = Vector3.up * (speed * Time.deltaTime);
        topWave.position += direction;
        botWave.position -= direction;
    }
}
