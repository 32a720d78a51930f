/*
 * Extends the missile so that, on its first explosion, it scatters souls evenly around a circle
 * before the base explosion runs.
 */
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class WastelandBossProjectileController : MissileController
{
    [SerializeField]
    private GameObject soulPrefab;

    [SerializeField]
    private int soulAmount;

    [SerializeField]
    private float soulSpeed;
    
    [SerializeField]
    private float soulDistance;
    public override void Explode()
    {
        if (_exploded) return;
        // With soulAmount 4 the step is 90 degrees, so a random start of 30 gives 30, 120, 210 and
        // 300; zero souls spawns nothing.
        var angle = 360f / soulAmount;
        var currentAngle = Random.Range(0f, angle);
        for (var i = 0; i < soulAmount; i++)
        {
            var soul = Instantiate(soulPrefab, transform.position, Quaternion.AngleAxis(currentAngle, Vector3.forward))
                .transform;
            var targetPos = soul.transform.position + soul.transform.right * soulDistance;
            // SetSpeedBased makes soulSpeed units per second, not a duration.
            soul.DOMove(targetPos, soulSpeed).SetEase(Ease.Linear).SetSpeedBased()
                .onComplete += () => Destroy(soul.gameObject);
            currentAngle += angle;
        }

        base.Explode();
    }
}
