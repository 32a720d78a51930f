// Stand-in for Cartoon FX's CFX_AutoRotate: while enabled, turns its transform at a set speed every frame.
using UnityEngine;

public class CFX_AutoRotate : MonoBehaviour
{
    // Degrees per second around each axis.
    public Vector3 rotation;
    public Space space = Space.Self;

    void Update()
    {
        transform.Rotate(rotation * Time.deltaTime, space);
    }
}
