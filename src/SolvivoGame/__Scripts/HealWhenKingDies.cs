using MoreMountains.CorgiEngine;
using UnityEngine;

/// <summary>
/// Keeps this object at full health for as long as the king's health is at or below zero.
/// </summary>
public class HealWhenKingDies : MonoBehaviour
{
    private Health _health;

    // Start is called before the first frame update
    private void Start()
    {
        _health = GetComponent<Health>();
    }

    // Update is called once per frame
    private void Update()
    {
        // _theKing is checked before KingVariables._health is read.
        if (gameObject.activeSelf && KingVariables._theKing && KingVariables._health.CurrentHealth <= 0f && _health && _health.CurrentHealth < _health.MaximumHealth)
        {
            _health.CurrentHealth = _health.MaximumHealth;
        }
    }
}
