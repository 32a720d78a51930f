/*
 * Kills the living king with 1000 damage whenever he leaves an axis-aligned box centred on this
 * object's position plus the offset, fixed at Start. For a box of size (10, 4) at the origin, a
 * king at x 5 stays inside and a king at x 5.1 is killed.
 */
using UnityEngine;

public class KillPlayerOnExit : MonoBehaviour
{
    [SerializeField] private Vector2 killZoneSize = Vector2.one;
    [SerializeField] private Vector2 killZoneOffset = Vector2.zero;

    private Vector2 _realPos;
    private Vector2 _realDistance;
    private Transform _kingTransform;
    private MoreMountains.CorgiEngine.Health _kingHealth;

    void Start()
    {
        _realPos = (Vector2)transform.position + killZoneOffset;
        _realDistance = killZoneSize/2;
        _kingTransform = KingVariables._theKing.transform;
        _kingHealth = KingVariables._health;
    }

    void Update()
    {
        if (_kingHealth.IsAlive == false)
            return;

        Vector2 kingPosition = _kingTransform.position;

        if (Mathf.Abs(_realPos.x - kingPosition.x) > _realDistance.x ||
            Mathf.Abs(_realPos.y - kingPosition.y) > _realDistance.y)
            KingVariables._health.Damage(1000, gameObject, 2, 2, false);
    }
}
