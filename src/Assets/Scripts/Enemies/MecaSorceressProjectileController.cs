/*
 * Turns a bouncing missile into one that travels in pathsAmount legs, braking to a stop after
 * each, re-aiming at the player before the next, and destroying itself after the last.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class MecaSorceressProjectileController : BouncingMissileController
{
    [SerializeField] [MinValue(0)] private int pathsAmount;
    [SerializeField] [MinValue(0.1f)] private float pathDuration;
    [SerializeField] [MinValue(0.1f)] private float betweenPathTime;
    [SerializeField] private MMFeedbacks changeDirection;
    
    protected override void Start()
    {
        base.Start();
        
        // Captured after base.Start, so every leg restarts at the initial speed.
        var defaultSpeed = Speed;
        
        // Example with pathsAmount 2: wait, brake over 0.2 s, pause, re-aim and restore speed,
        // play changeDirection, wait, brake, destroy. With 0 the sequence is empty.
        var s = DOTween.Sequence();
        for (var i = 0; i < pathsAmount; ++i)
        {
            if (i > 0)
            {
                s.AppendCallback(() => changeDirection?.PlayFeedbacks());
            }
            s.AppendInterval(pathDuration);
            s.Append(DOVirtual.Float(Speed, 0, .2f, (value) => Speed = value));
            if (i < pathsAmount - 1)
            {
                s.AppendInterval(betweenPathTime);
                s.AppendCallback(() =>
                {
                    MoveDirection = (KingVariables._theKing.transform.position - transform.position).normalized;
                    Speed = defaultSpeed;
                });
            }
            else s.AppendCallback(DestroyObject);
        }
    }
}
