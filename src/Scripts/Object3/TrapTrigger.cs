/*
 * Turns on every Trap under its parent once when the King enters, and resets them after a timer,
 * on the King's death or on enable, depending on its flags. Its own colliders are disabled on
 * activation and re-enabled on reset, so it cannot fire again in between.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class TrapTrigger : MonoBehaviour
{
    [Header("Cofiguration")]
    [SerializeField] private bool reset;
    [SerializeField] private bool ResetOnEnable;
    [SerializeField] private bool resetOnDead;
    [SerializeField] private float resetTime;

    private Collider2D[] _colliders;
    private Trap[] _traps;

    private bool _active;
    private float _activeTime;

    private void Awake()
    {
        _colliders = GetComponentsInChildren<Collider2D>();
        // Collects Traps across the parent's whole hierarchy, so sibling objects count too.
        _traps = transform.parent.GetComponentsInChildren<Trap>();
    }

    private void OnEnable()
    {
        if (ResetOnEnable)
        {
            ResetTrap();
        }
    }

    private void Update()
    {
        if (!_active) return;

        // The death check runs before the timer check.
        if (resetOnDead && KingVariables._Character.ConditionState.CurrentState ==
            CharacterStates.CharacterConditions.Dead)
        {
            ResetTrap();
            return;
        }

        if (reset && Time.time - _activeTime >= resetTime)
        {
            ResetTrap();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Matches the King by name substring and requires health above zero.
        if (other.name.Contains("The King") && KingVariables._health.CurrentHealth > 0)
        {
            foreach (var c in _colliders)
            {
                c.enabled = false;
            }

            ActiveTrap();
        }
    }

    public void ActiveTrap()
    {
        // The _active guard ignores repeated calls until ResetTrap clears it.
        if (!_active)
        {
            _active = true;
            _activeTime = Time.time;
            
            foreach (var c in _traps)
            {
                c.OnActiveTrap();
            }
        }
    }

    public void ResetTrap()
    {
        foreach (var c in _traps)
        {
            c.OnResetTrap();
        }

        foreach (var c in _colliders)
        {
            c.enabled = true;
        }

        _active = false;
    }
}
