/*
 * Makes a pupil drift toward the player each frame. Awake keeps the eye with a chance of eyeChance
 * percent, and on disable the pupil is tweened back to its centre.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class MonsterEyeFollowScript : MonoBehaviour
{
    [SerializeField]
    private Transform pupil;
    [SerializeField]
    private float distance = 2f;
    [SerializeField] 
    private float eyeChance = 50f;
    private bool _open;

    private void Awake()
    {
        // Random.value lies between 0 and 1, so with eyeChance 50 about half the eyes hide, and
        // 100 or more keeps every eye.
        if (UnityEngine.Random.value * 100 > eyeChance) gameObject.SetActive(false);
    }

    private void Update()
    {
        Vector2 direction = (KingVariables._theKing.transform.position - pupil.position).normalized;
        // Only x is scaled, so with distance 2 the pupil swings twice as far sideways as it does
        // vertically.
        direction.x *= distance;
        pupil.localPosition = Vector2.Lerp(pupil.localPosition, direction, 3f * Time.deltaTime) ;
    }

    public void OnDisable()
    {
        pupil.DOLocalMove(Vector3.zero, 0.5f);
    }
}
