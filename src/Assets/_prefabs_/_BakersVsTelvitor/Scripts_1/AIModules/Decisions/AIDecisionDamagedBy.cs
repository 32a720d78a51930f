/*
 * Decides true once Health reports damage from an instigator that matches the layer mask and tag,
 * and resets on each state entry. Optionally, a hit widens the assigned detector line to 100 for
 * one frame, then restores the values saved in Start.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(Health))]
public class AIDecisionDamagedBy : AIDecisionBrarolio
{
    [SerializeField] private LayerMask damagedByMask;
    [SerializeField] [Tag] private string damagedByTag;

    private bool _damaged;

    [SerializeField] private bool increaseDetectionForSeconds;
    [SerializeField] private DetectorLineAeternum _detectorLineTelvitor;

    /// <summary>
    /// Original ray width and detection distance, recorded in Start.
    /// </summary>
    private float ogW, ogD;

    protected override void Start()
    {
        // Register a method to be executed when we get hit
        health.OnHitDamage += OnHitDamage;
        if (_detectorLineTelvitor)
        {
            ogW = _detectorLineTelvitor.RayWidth;
            ogD = _detectorLineTelvitor.DetectionDistance;
        }
    }

    public override bool Decide()
    {
        return _damaged;
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        _damaged = false;
    }

    private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        // Null instigators are ignored. An empty mask or an empty tag matches any instigator.
        if (instigator == null)
            return;
        
        // if the instigator is on a matching layer, we turn into a hurt state
        if (damagedByMask == 0 || damagedByMask.Match(instigator))
        {
            // tag
            if (damagedByTag.Length == 0 || instigator.CompareTag(damagedByTag))
            {
                if (increaseDetectionForSeconds && _detectorLineTelvitor)
                {
                    StartCoroutine(IncreaseDetectionCoroutine());
                }
                _damaged = true;
            }
        }
    }

    /// <summary>
    /// Coroutines stop when the object is disabled, so re-enabling restores the saved values in
    /// case a widening was cut off. On the first enable, before Start runs, ogW is still 0 and
    /// nothing is written.
    /// </summary>
    private void OnEnable()
    {
        if (ogW != 0 && _detectorLineTelvitor)
        {
            _detectorLineTelvitor.RayWidth = ogW;
            _detectorLineTelvitor.DetectionDistance = ogD;
        }
    }

    private IEnumerator IncreaseDetectionCoroutine()
    {
        _detectorLineTelvitor.RayWidth = 100;
        _detectorLineTelvitor.DetectionDistance = 100;
        yield return null;
        _detectorLineTelvitor.RayWidth = ogW;
        _detectorLineTelvitor.DetectionDistance = ogD;
    }
}
