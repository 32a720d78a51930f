/*
 * After StartNow is called, moves the object toward the king every frame at a speed that keeps
 * rising, and destroys it once it is within one unit on both axes.
 */
using UnityEngine;

public class DarkMatterAbsorb : MonoBehaviour
{
    float count;
    bool canStart;

    void Start()
    {
        count = 0;
    }

    void Update()
    {
        if (canStart)
        {
            // count rises by 0.1 per frame, not per second, so the speed of 20*count units per
            // second is 20 after ten frames and climbs faster at higher frame rates.
            count += 0.1f;
            Vector3 playerPos = KingVariables._theKing.transform.position;
            // Each axis moves on its own and only while it is more than one unit off, so the path
            // runs diagonal first and then straight.
            if (playerPos.x - transform.position.x > 1)
            {
                transform.position = new Vector3(transform.position.x + 20 * Time.deltaTime * count, transform.position.y, transform.position.z);
            }
            else if (playerPos.x - transform.position.x < -1)
            {
                transform.position = new Vector3(transform.position.x - 20 * Time.deltaTime * count, transform.position.y, transform.position.z);
            }
            if (playerPos.y - transform.position.y > 1)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y + 20 * Time.deltaTime * count, transform.position.z);
            }
            else if (playerPos.y - transform.position.y < -1)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y - 20 * Time.deltaTime * count, transform.position.z);
            }
            if ((playerPos.x - transform.position.x < 1 && playerPos.x - transform.position.x > -1) && (playerPos.y - transform.position.y < 1 && playerPos.y - transform.position.y > -1))
            {
                Destroy(gameObject);
            }
        }
    }

    public void StartNow()
    {
        canStart = true;
    }
}
