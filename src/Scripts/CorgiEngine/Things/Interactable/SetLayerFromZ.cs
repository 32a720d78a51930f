/*
 * Each frame, sets the sprite's sorting order from its z position. Negative z gives 6. Positive z
 * gives -2 for an object named "Sprite" and -1 otherwise. At exactly z 0 the order is left as it
 * was.
 */
using UnityEngine;

public class SetLayerFromZ : MonoBehaviour
{
    void Update()
    {
        if (gameObject.name == "Sprite")
        {
            if (transform.position.z > 0)
            {
                GetComponent<SpriteRenderer>().sortingOrder = -2;
            }

            if (transform.position.z < 0)
            {
                GetComponent<SpriteRenderer>().sortingOrder = 6;
            }
        }
        else
        {
            if (transform.position.z > 0)
            {
                GetComponent<SpriteRenderer>().sortingOrder = -1;
            }

            if (transform.position.z < 0)
            {
                GetComponent<SpriteRenderer>().sortingOrder = 6;
            }
        }
    }
}
