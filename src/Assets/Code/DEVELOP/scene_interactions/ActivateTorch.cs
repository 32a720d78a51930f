/*
 * If the saved key checked through ESAsync exists at Start, sets status 1 on every listed torch
 * animator.
 */
using UnityEngine;

public class ActivateTorch : MonoBehaviour
{
    [SerializeField]
    Animator[] _animators;
    void Start()
    {
        if (ESAsync.KeyExists("BullDoorPrefabWOTFEast1-B"))
        {
            foreach (var anim in _animators)
            {
                anim.SetInteger("status",1);
            }
        }
    }

    void Update()
    {

    }
}
