/*
 * Splits a slime into two spawned slimes that hop upward, then kills the original. The pair is
 * invulnerable for 0.2 s with AutoRespawnDuration zeroed, after which DestroyIfKingDie is enabled
 * on both.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class SlimeController : MonoBehaviour
{
    private Health _health;
    public GameObject splitSlimeToRight;
    public GameObject splitSlimeToLeft;
    public GameObject SlimeExplosion;
    public bool splitted = false;
    public float jumpHeight;
    
    
    public void splitSlime(Health health)
    {
        // splitted blocks repeat splits until makeTemporaryInvulnerable clears it.
        if (!splitted)
        {
            splitted = true;
            GameObject theLeftSlime = Instantiate(splitSlimeToRight, transform.position, Quaternion.identity);
            theLeftSlime.GetComponent<CorgiController>().AddVerticalForce(jumpHeight);
            GameObject theRightSlime = Instantiate(splitSlimeToLeft, transform.position, Quaternion.identity);
            theRightSlime.GetComponent<CorgiController>().AddVerticalForce(jumpHeight);
            // Hosting the coroutine on a spawned slime's Health keeps it running after the
            // original is killed on the next line.
            theRightSlime.GetComponent<Health>().StartCoroutine(makeTemporaryInvulnerable(theRightSlime, theLeftSlime, health));
            health.Kill();
        }
    }
    
    private IEnumerator makeTemporaryInvulnerable(GameObject left, GameObject right, Health health)
    {
        
        left.GetComponent<Health>().Invulnerable = true;
        right.GetComponent<Health>().Invulnerable = true;
        if (left.GetComponent<AutoRespawn>() != null || right.GetComponent<AutoRespawn>())
        {
            left.GetComponent<AutoRespawn>().AutoRespawnDuration = 0;
            right.GetComponent<AutoRespawn>().AutoRespawnDuration = 0;
        }
        // The spawned slimes get a 0.2 s grace period before they can be hurt.
        yield return new WaitForSeconds(0.2f);
        left.GetComponent<Health>().Invulnerable = false;
        right.GetComponent<Health>().Invulnerable = false;
        if (left.GetComponent<DestroyIfKingDie>() != null || right.GetComponent<DestroyIfKingDie>() != null)
        {
            left.GetComponent<DestroyIfKingDie>().enabled = true;
            right.GetComponent<DestroyIfKingDie>().enabled = true;
        }
        splitted = false;
    }
}
