/*
 * Each frame, turns this object about z toward the King, measured from its parent's up direction.
 * It turns only while the King lies within angleLimit degrees of that direction; outside that cone
 * the last rotation is kept.
 */
using UnityEngine;

public class scrLookAtLimit : MonoBehaviour
{
    public float angleLimit;
    public float smoothness;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 dirToTarget = new Vector2(KingVariables._theKing.transform.position.x - transform.position.x,  KingVariables._theKing.transform.position.y - transform.position.y);
        var veci = transform.parent.rotation * Vector2.up;

        if (Vector2.Angle(veci, dirToTarget) <= angleLimit)
        {
            // eulerAngles.z wraps to 0..360, so a signed -30 reads as 330; added to the parent's z
            // it still names the same angle.
            var limitRot = Quaternion.Euler(0, 0,Vector2.SignedAngle(veci, dirToTarget));
            var newRot = Quaternion.Euler(0, 0, transform.parent.rotation.eulerAngles.z+limitRot.eulerAngles.z);
            transform.rotation = Quaternion.Lerp(transform.rotation, newRot, smoothness);
        }
    }
}
