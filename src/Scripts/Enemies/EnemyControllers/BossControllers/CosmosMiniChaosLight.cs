/*
 * Makes a circular light area harmless to the player only while the King's box lies wholly within
 * an inner circle, which is the collider radius shrunk by borderSize. Any corner beyond that
 * circle arms KillPlayerOnTouch, and leaving the trigger disarms it. CheckInsideBorder runs the
 * same corner test for any collider.
 */
using System.Linq;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class CosmosMiniChaosLight : MonoBehaviour
{
    [SerializeField]
    private float borderSize;

    /// <summary>
    /// Scratch buffer for the four box corners, shared by both checks so no array is allocated per
    /// physics step.
    /// </summary>
    private readonly Vector2[] _corners = new Vector2[4];
    private KillPlayerOnTouch _killPlayerOnTouch;
    private CircleCollider2D _circleCollider;

    private void Awake()
    {
        _killPlayerOnTouch = GetComponent<KillPlayerOnTouch>();
        _circleCollider = GetComponent<CircleCollider2D>();
    }

    private void Start()
    {
        // Starts disarmed, so touching the light does nothing until the stay check has run.
        _killPlayerOnTouch.Activate = false;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;

        KingVariables._boxCollider2D.bounds.GetCorners(KingVariables._theKing.transform, _corners);

        // Clamped at zero: with radius 2 and borderSize 2.5 the inner circle has radius 0, so any
        // corner away from the centre counts as outside.
        var radius = Mathf.Max(_circleCollider.radius - borderSize, 0);
        var alive = false;

        foreach (var corner in _corners)
        {
            if (Vector2.Distance(transform.position, corner) > radius)
            {
                alive = true;
                break;
            }
        }

        _killPlayerOnTouch.Activate = alive;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;

        _killPlayerOnTouch.Activate = false;
    }

    public bool CheckInsideBorder(Collider2D incomingCollider)
    {
        incomingCollider.bounds.GetCorners(incomingCollider.transform, _corners);

        var radius = Mathf.Max(_circleCollider.radius - borderSize, 0);
        var outsideBorder = false;

        foreach (var corner in _corners)
        {
            if (Vector2.Distance(transform.position, corner) > radius)
            {
                outsideBorder = true;
                break;
            }
        }

        return outsideBorder;
    }
}
