/*
 * Turns a DamageOnTouch on while the player overlaps the ring and any corner of the king's box
 * lies beyond the ring's inner radius. The inner radius is the circle collider's radius minus the
 * border size. Leaving the ring turns the damage back off. The same corner test is offered for any
 * collider.
 */
using System;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Random = UnityEngine.Random;

public class QueenBossLightRing : MonoBehaviour
{
    [SerializeField] private float borderSize;
    private DamageOnTouch _killPlayerOnTouch;
    private CircleCollider2D _collider2D;
    /// <summary>
    /// A single buffer that both methods overwrite with four corner points.
    /// </summary>
    private readonly Vector2[] _corners = new Vector2[4];

    private void Awake()
    {
        _killPlayerOnTouch = GetComponent<DamageOnTouch>();
        _collider2D = GetComponent<CircleCollider2D>();
    }

    private void Start()
    {
        // Starts harmless until the first stay check decides otherwise.
        _killPlayerOnTouch.enabled = false;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;
        
        // The corners come from the king's static box collider, not from the collider that entered
        // the trigger.
        KingVariables._boxCollider2D.bounds.GetCorners(KingVariables._theKing.transform, _corners);
        
        // A radius of 5 with a border of 1 gives 4. The value is clamped at 0, so any corner off
        // the centre then counts as outside.
        var ringRadius = Mathf.Max(_collider2D.radius - borderSize, 0);

        var hasSomePointOutside = false;
        foreach (var corner in _corners)
        {
            if (Vector2.Distance(transform.position, corner) > ringRadius)
            {
                hasSomePointOutside = true;
                break;
            }
        }

        _killPlayerOnTouch.enabled = hasSomePointOutside;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;
        
        _killPlayerOnTouch.enabled = false;
    }

    /// <summary>
    /// Returns true when at least one corner of the given collider lies outside the inner radius,
    /// and false when all four are inside.
    /// </summary>
    public bool CheckInsideBorder(Collider2D incomingCollider)
    {
        incomingCollider.bounds.GetCorners(incomingCollider.transform, _corners);
        
        var ringRadius = Mathf.Max(_collider2D.radius - borderSize, 0);
        
        var hasSomePointOutside = false;
        foreach (var corner in _corners)
        {
            if (Vector2.Distance(transform.position, corner) > ringRadius)
            {
                hasSomePointOutside = true;
                break;
            }
        }

        return hasSomePointOutside;
    }
}
