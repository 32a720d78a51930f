/*
 * Polls every frame until no GameObject carries enemiesTag, then calls ResetEndReached once on the
 * MovingPlatform beside it and latches doorOpened so polling stops.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class OpenDoorWhenEnemyDies : MonoBehaviour
{
    public string enemiesTag;
    public bool doorOpened;
    private MovingPlatform movingPlatform;

    private void Start()
    {
        movingPlatform = GetComponent<MovingPlatform>();
    }

    private void Update()
    {
        if (!doorOpened)
        {
            var count = GameObject.FindGameObjectsWithTag(enemiesTag).Length;

            if (count == 0)
            {
                movingPlatform.ResetEndReached();
                doorOpened = true;
            }
        }
    }
}
