/*
 * Extends the bouncing missile so that, after the base impact handling and only if it has not
 * exploded, it scatters shrapnel in a ring.
 */
using DG.Tweening;
using UnityEngine;

public class AbyssIgnisProjectileController : BouncingMissileController
{
    [Header("Shrapnel Settings")] [SerializeField] private int shrapnelAmount;
    [SerializeField] private float shrapnelSpeed;
    [SerializeField] private float shrapnelDistance;

    [SerializeField] private GameObject shrapnelPrefab;

    public override void Impact(Collision2D collision)
    {
        base.Impact(collision);
        if (Exploded)
        {
            return;
        }

        // Pieces are spaced 360/shrapnelAmount degrees apart from a random start in [0, step), so
        // 6 pieces fly 60 degrees apart. Each moves along its right axis for shrapnelDistance at
        // shrapnelSpeed units per second and is then destroyed.
        var divideAngle = 360f / shrapnelAmount;
        var defaultAngle = Random.Range(0f, divideAngle);
        for (var i = 0; i < shrapnelAmount; i++)
        {
            var soul = Instantiate(shrapnelPrefab, transform.position,
                Quaternion.AngleAxis(defaultAngle, Vector3.forward)).transform;
            var target = soul.transform.position + soul.transform.right * shrapnelDistance;
            soul.DOMove(target, shrapnelSpeed).SetEase(Ease.Linear).SetSpeedBased()
                .onComplete = () => { Destroy(soul.gameObject); };
            defaultAngle += divideAngle;
        }
    }
}
