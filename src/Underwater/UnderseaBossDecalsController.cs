/*
 * Walks this object's children as damage marks while health falls, moving a feedback effect to the
 * next mark and writing the current health into the sprite's _HealthDecalSlider shader property.
 * isBattery chooses whether health comes from a battery controller or from a boss's
 * current-to-total ratio.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using NaughtyAttributes;

public class UnderseaBossDecalsController : MonoBehaviour
{
    [SerializeField] private bool isBattery;
    [SerializeField, HideIf("isBattery")] private UnderseaBossController boss;
    [SerializeField, ShowIf("isBattery")] private UnderseaBossBatteryController battery;
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private MMFeedbacks decalFeedbacks;
    private MaterialPropertyBlock _propertyBlock;
    private static readonly int HealthDecalSlider = Shader.PropertyToID("_HealthDecalSlider");
    private int _decalIndex;

    private void Awake()
    {
        _propertyBlock = new MaterialPropertyBlock();
    }

    private void Update()
    {
        // Children split health evenly: with 4 children spotValue is 0.25 and the marks trigger at
        // thresholds 0.75, 0.5, 0.25 and 0 in turn.
        var spotValue = 1f / transform.childCount;
        if (isBattery)
        {
            // Battery health is compared as is, with no total to divide by, and with <= where the
            // boss branch uses <.
            if (battery.CurrentHealth <= spotValue * (transform.childCount - _decalIndex - 1))
            {
                // At most one mark advances per frame, so a large hit reveals the skipped marks
                // over the next frames.
                decalFeedbacks.transform.position = transform.GetChild(_decalIndex++).position;
                decalFeedbacks.PlayFeedbacks();
                spriteRenderer.GetPropertyBlock(_propertyBlock);
                _propertyBlock.SetFloat(HealthDecalSlider, battery.CurrentHealth);
                spriteRenderer.SetPropertyBlock(_propertyBlock);
            }
        }
        else
        {
            var health = boss.CurrentHealth / (float)boss.TotalHealth;
            if (health < spotValue * (transform.childCount - _decalIndex - 1))
            {
                decalFeedbacks.transform.position = transform.GetChild(_decalIndex++).position;
                decalFeedbacks.PlayFeedbacks();
                spriteRenderer.GetPropertyBlock(_propertyBlock);
                _propertyBlock.SetFloat(HealthDecalSlider, health);
                spriteRenderer.SetPropertyBlock(_propertyBlock);
            }
        }
    }
}
