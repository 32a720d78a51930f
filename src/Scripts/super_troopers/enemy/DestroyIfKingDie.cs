using MoreMountains.CorgiEngine;
using UnityEngine;

/// <summary>
/// While enabled, destroys its object when the King dies for good (the split slimes must not outlive a respawn).
/// </summary>
public class DestroyIfKingDie : MonoBehaviour
{
    private void Update()
    {
        if (CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState &&
            KingVariables._Character.TotalDie)
            Destroy(gameObject);
    }
}
