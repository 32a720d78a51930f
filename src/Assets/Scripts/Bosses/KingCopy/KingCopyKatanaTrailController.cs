/*
 * Sweeps a box damage collider open along a line from a start point to a target point, holds it,
 * then closes it from the start end. Each frame the particle emitter shapes copy the collider's
 * size and offset so the visuals match the hit area. Work must be called to place the trail and
 * start the sequence.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class KingCopyKatanaTrailController : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem[] particleSystems;

    [SerializeField]
    private BoxCollider2D damageCollider;

    private float _targetDistance;

    private float _speed;

    private float _waitBeforeClose;

    private void Update()
    {
        foreach (var particleSystem in particleSystems)
        {
            var psShape = particleSystem.shape;
            psShape.scale = damageCollider.size;
            psShape.position = damageCollider.offset;
        }
    }

    public void Work(Vector3 position, Vector3 targetPosition, float speed, float waitBeforeClose)
    {
        transform.position = position;
        // Rotates the trail so its local x axis points at the target, letting the collider grow
        // along x.
        transform.rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, targetPosition - position), Vector3.forward);
        _targetDistance = Vector3.Distance(position, targetPosition);
        _speed = speed;
        _waitBeforeClose = waitBeforeClose;
        StartCoroutine(WorkCoroutine());
    }

    private IEnumerator WorkCoroutine()
    {
        // With SetSpeedBased the third argument is units per second rather than a duration, so 6
        // units at speed 12 take 0.5 s.
        var tween = DOVirtual.Float(0, _targetDistance, _speed, OpenCollider)
            .SetSpeedBased()
            .SetEase(Ease.Linear);
        // Particles start two frames after the opening tween begins.
        yield return null;
        yield return null;
        foreach (var particleSystem in particleSystems)
        {
            particleSystem.Play();
        }
        yield return tween.WaitForCompletion();
        yield return new WaitForSeconds(_waitBeforeClose);
        tween = DOVirtual.Float(0, _targetDistance, _speed, CloseCollider)
            .SetSpeedBased()
            .SetEase(Ease.Linear);
        yield return tween.WaitForCompletion();
        foreach (var particleSystem in particleSystems)
        {
            particleSystem.Stop();
        }
    }

    /// <summary>
    /// The width grows from 0 with the offset at half the width, so the near edge stays at the
    /// origin: x = 4 gives size 4 and offset 2, covering 0 to 4.
    /// </summary>
    private void OpenCollider(float x)
    {
        var s = damageCollider.size;
        s.x = x;
        damageCollider.size = s;
        var o = damageCollider.offset;
        o.x = x / 2;
        damageCollider.offset = o;
    }
    
    /// <summary>
    /// The near edge advances toward the target while the far edge stays put: with target 6 and x =
    /// 2, size 4 and offset 4 cover 2 to 6.
    /// </summary>
    private void CloseCollider(float x)
    {
        var s = damageCollider.size;
        s.x = _targetDistance - x;
        damageCollider.size = s;
        var o = damageCollider.offset;
        o.x = _targetDistance / 2 + x / 2;
        damageCollider.offset = o;
    }
}
