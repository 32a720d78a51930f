/*
 * When the object named "The King" enters this trigger, moves a respawn checkpoint onto the
 * nearest glass platform that is still Alive and makes it the level's current checkpoint.
 * Platforms come from the Inspector-filled array, and their state is set by
 * MechaGlassPlatformController. So the checkpoint follows whichever intact platform is closest at
 * the moment of the fall.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class MechaFloorDamageController : MonoBehaviour
{
    public MechaGlassPlatformController[] mechaGlassList;
    public CheckPoint spawnCheckPoint;
    private bool _triggered;

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Matches by exact GameObject name, so a renamed king object never triggers this.
        if (other.name.Equals("The King"))
        {
            var validPlatforms = mechaGlassList.Where(glassPlatform =>
                glassPlatform.GlassCurrentState == MechaGlassPlatformController.GlassState.Alive).ToList();
            
            // Starting value that any real distance is expected to beat. The strict comparison
            // keeps the first platform on ties: distances 4, 2, 2 select index 1.
            float closestDistanceToKing = 9999;
            int closestPlatformIndex = 0;
            for (int i = 0; i < validPlatforms.Count; i++)
            {
                var distanceToKing = Vector2.Distance(KingVariables._theKing.transform.position, validPlatforms[i].transform.position);
                if(distanceToKing < closestDistanceToKing)
                {
                    closestDistanceToKing = distanceToKing;
                    closestPlatformIndex = i;
                }
            }
            
            // With no Alive platforms, the checkpoint stays where it was but is still assigned
            // below.
            if (validPlatforms.Count > 0)
                spawnCheckPoint.transform.position = validPlatforms[closestPlatformIndex].kingTpPosition.position;
            LevelManager.Instance.CurrentCheckPoint = spawnCheckPoint;
        }
        
    }
    private System.Collections.IEnumerator TpCoroutine()
    {
        if (_triggered) yield break;
        _triggered = true;
        yield return new WaitForSeconds(0.5f);
        var validPlatforms = mechaGlassList.Where(glassPlatform =>
                glassPlatform.GlassCurrentState == MechaGlassPlatformController.GlassState.Alive).ToList();
            
        float closestDistanceToKing = 9999;
        int closestPlatformIndex = 0;
        for (int i = 0; i < validPlatforms.Count; i++)
        {
            var distanceToKing = Vector2.Distance(KingVariables._theKing.transform.position, validPlatforms[i].transform.position);
            if(distanceToKing < closestDistanceToKing)
            {
                closestDistanceToKing = distanceToKing;
                closestPlatformIndex = i;
            }
        }
            
        KingVariables._theKing.transform.position = validPlatforms[closestPlatformIndex].kingTpPosition.position;
        yield return null;
        _triggered = false;
    }
}
