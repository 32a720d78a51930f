/*
 * Each frame, rotates this object about Z so that its local right axis points at the first player.
 * Example: a player directly above gives a SignedAngle of 90 degrees.
 */
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;

public class LookAtPlayer : MonoBehaviour
{
    protected Transform target;

    void Start()
    {
        target = LevelManager.Instance.Players[0].transform;
    }

    void Update()
    {
        Vector3 dif = target.position - transform.position;
        Quaternion newRot = Quaternion.AngleAxis(Vector3.SignedAngle(Vector3.right, dif, Vector3.forward), Vector3.forward);
        transform.rotation = newRot;
    }
}
