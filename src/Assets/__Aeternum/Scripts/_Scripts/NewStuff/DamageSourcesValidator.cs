/*
 * Lets a Health component take damage only from chosen directions. The health is held
 * invulnerable, and each zero-damage hit it reports is re-applied as real damage when the king
 * stands inside one of the configured angle ranges. Angles are measured counterclockwise from the
 * object's right axis, around a point shifted by offset, in the range 0 to 360. In the editor,
 * each range is drawn as two rays and an arc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class DamageSourcesValidator : MonoBehaviour
{
    [SerializeField] private Vector2 offset;
    [SerializeField, ReorderableList] 
    private List<DamageSource> damageSources;

    private Health _health;
    private bool _receivingDamage;

    private void Awake()
    {
        _health = GetComponent<Health>();
    }

    private void Start()
    {
        // Runs in Start, after Awake has fetched _health; from here, damage only lands through the
        // Damage call in OnHitZeroDamage.
        _health.Invulnerable = true;
        _health.OnHitZeroDamage += OnHitZeroDamage;
    }

    private void OnHitZeroDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration)
    {
        // While a re-applied hit is in progress the flag is set, so any nested call made during
        // that Damage returns at once.
        if (_receivingDamage) return;
        // The direction test uses the king's position, not the instigator that was passed in.
        if (!CheckValidSource(KingVariables._theKing)) return;

        _receivingDamage = true;
        // Invulnerability is lifted only around this single Damage call and then restored.
        receiver.Invulnerable = false;
        receiver.Damage(damage, instigator, flickerDuration, invincibilityDuration, false);
        receiver.Invulnerable = true;
        _receivingDamage = false;
    }

    private bool CheckValidSource(GameObject instigator)
    {
        var direction = instigator.transform.position - (transform.position + (Vector3)offset);
        var angle = Vector3.SignedAngle(transform.right, direction, Vector3.forward);
        // SignedAngle returns -180 to 180; adding 360 and taking the modulo maps it to 0 to 360,
        // so -90 becomes 270.
        angle = (360 + angle) % 360;

        // Both bounds are exclusive, so an angle exactly on an edge is rejected; with an empty
        // list no hit passes.
        return damageSources.Any(source => angle > source.Angle.x && angle < source.Angle.y);
    }

    private void OnDrawGizmos()
    {
        // The ray length grows with the number of ranges, while arc i has radius 1 + 0.5*i, so
        // with 3 ranges the rays of length 4 reach past the outermost arc at 2.
        var gizmoRadius = 1 + damageSources.Count;
        var gizmoCenter = transform.position + (Vector3)offset;
        
        for (var i = 0; i < damageSources.Count; i++)
        {
            var source = damageSources[i];
            // A range gets a random, fully saturated color when its color is unset or matches the
            // previous range's, so neighboring ranges stay distinct.
            if (source.GizmoColor == default)
            {
                source.GizmoColor = UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 0.5f, 1f);
            }
            else if (i > 0 && source.GizmoColor == damageSources[i-1].GizmoColor)
            {
                source.GizmoColor = UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 0.5f, 1f);
            }
            
            Gizmos.color = source.GizmoColor;
            var minAngle = Quaternion.AngleAxis(source.Angle.x, Vector3.forward);
            var maxAngle = Quaternion.AngleAxis(source.Angle.y, Vector3.forward);
            var minDirection = minAngle * transform.right;
            Gizmos.DrawLine(gizmoCenter, gizmoCenter + minDirection * gizmoRadius);
            var maxDirection = maxAngle * transform.right;
            Gizmos.DrawLine(gizmoCenter, gizmoCenter + maxDirection * gizmoRadius);

            Vector3 lastPos = Vector3.zero;
            float angleDiff = source.Angle.y - source.Angle.x;
            // Draws one segment per whole degree starting from the min ray, so a range narrower
            // than 2 degrees draws no arc.
            for (int j = 0; j < angleDiff; j++)
            {
                var quaternion = Quaternion.AngleAxis(j, Vector3.forward);
                var newPos = gizmoCenter + quaternion * minDirection * ( 1 + 0.5f * i );
                if (j > 0)
                {
                    Gizmos.DrawLine(newPos, lastPos);
                }
                lastPos = newPos;
            }
        }
    }

    [Serializable]
    private class DamageSource
    {
        [SerializeField, MinMaxSlider(0, 360)]
        private Vector2 angle;
        [SerializeField, ReadOnly]
        private Color gizmoColor;

        public Vector2 Angle
        {
            get => angle;
            set => angle = value;
        }
        public Color GizmoColor
        {
            get => gizmoColor;
            set => gizmoColor = value;
        }
    }
}
