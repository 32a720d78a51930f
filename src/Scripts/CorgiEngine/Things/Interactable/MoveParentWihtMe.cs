/*
 * Each frame, sets this object's world position to the child's local position.
 */
using UnityEngine;

public class MoveParentWihtMe : MonoBehaviour
{
    public GameObject child;
    void Update()
    {
        transform.position = child.transform.localPosition;
    }
}
