/*
 * Rocks the object every frame around the Z axis on a sine wave, between -angle and +angle
 * degrees, with speed scaling how fast it swings.
 */
using UnityEngine;

public class RotateDecoration2 : MonoBehaviour
{
    public float speed = 2;
    public float angle = 6;
    private float angle2;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        angle2 = (Mathf.Sin(Time.time * speed) * angle);
        transform.rotation = Quaternion.AngleAxis(angle2, Vector3.back);
    }

}
