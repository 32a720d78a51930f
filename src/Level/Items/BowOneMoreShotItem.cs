/*
 * A pickup that gives the bow one more shot and cycles its sprite's hue every frame.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class BowOneMoreShotItem : PickableItem
{
    private SpriteRenderer _spriteRenderer;
    
    private void Awake()
    {
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    private void Update()
    {
        Color.RGBToHSV(_spriteRenderer.color, out var h, out var s, out var v);
        // The hue rises 0.01 per frame. A white or grey sprite has zero saturation, so the shift
        // shows no change on it.
        h += 0.01f;
        _spriteRenderer.color = Color.HSVToRGB(h, s, v);
    }

    protected override void Pick()
    {
        KingVariables._bowController.ShotAmount += 1;
    }
}
