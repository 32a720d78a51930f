/*
 * Each frame, tilts this object about Z toward tilt times the character's horizontal speed clamped
 * to -1..1, eased by SmoothDampAngle, with angleSpdRef carrying velocity between frames; at speed
 * 3 the target is the full tilt.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class scrTilt : MonoBehaviour
{
    [SerializeField] private GameObject charCTRL;
    CorgiController _characterController;

    [SerializeField] private float tilt;
    [SerializeField] private float smooth;

    CharacterFly _characterFly;
    float angleSpdRef;
    float spd;
    void Start()
    {
        _characterController = charCTRL.GetComponent<CorgiController>();
    }

    void Update()
    {
        spd = Mathf.Clamp(_characterController.Speed.x,-1f,1f);
        float tiltAngleZ = Mathf.SmoothDampAngle(transform.rotation.eulerAngles.z,tilt*spd,ref angleSpdRef,smooth);
        transform.rotation = Quaternion.Euler(0,0,tiltAngleZ);
    }
}
