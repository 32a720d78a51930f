/*
 * Turns the parent toward the first collider that enters this trigger, and only the first.
 */
using UnityEngine;

public class FollowArrowController : MonoBehaviour
{
    private bool alreadyDetected;
    
    void Start()
    {
        
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (alreadyDetected) return;
        alreadyDetected = true;
        var parent = transform.parent;
        var parentsPosition = parent.transform.position;   var position = other.transform.position;
        // Atan2 of the parent minus the target's BoxCollider2D centre gives the angle pointing
        // away from the target; adding 180 makes it face the target. For a target straight to the
        // right, Atan2 gives 180, and 180 + 180 gives 0.
        var angleAux = System.Math.Atan2(parentsPosition.y - position.y - other.GetComponent<BoxCollider2D>().offset.y,
            parentsPosition.x - position.x - other.GetComponent<BoxCollider2D>().offset.x) *Mathf.Rad2Deg;
        parent.transform.rotation = Quaternion.Euler(0, 0, (float) angleAux + 180);
    }
}
