/*
 * Polls each frame until the boss fight has started and the player is more than 3 units above this
 * floor. Then it makes the floor a solid platform, swaps the camera boundary triggers and tells
 * the boss a new floor has been reached.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class FenixFloorController : MonoBehaviour
{

    private bool done;

    [SerializeField] private FenixController fenix;
    [SerializeField] private ProCamera2DTriggerBoundaries boundariesFrom;
    [SerializeField] private ProCamera2DTriggerBoundaries boundariesTo;

    private bool _triggered;

    private void Update()
    {
        if (!_triggered && KingVariables._theKing.transform.position.y - 3 > transform.position.y && fenix._bossStart)
        {

            GetComponent<BoxCollider2D>().enabled = true;

            gameObject.layer = LayerMask.NameToLayer("Platforms");
            boundariesFrom.gameObject.SetActive(false);
            boundariesTo.gameObject.SetActive(true);
            // _triggered makes this a one-time switch; without it, NextFloorReached would fire
            // every frame.
            _triggered = true;
            fenix.NextFloorReached();
        }
    }
}
