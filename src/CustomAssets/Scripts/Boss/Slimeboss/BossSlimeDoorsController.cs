/*
 * On each frame while the king's condition is Dead, this removes the object tagged BossSlime, sets
 * both doors to reset when the player respawns and re-enables the skill controller; the steps
 * repeat for as long as the king stays dead.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class BossSlimeDoorsController : MonoBehaviour
{
    public MovingPlatform rigthDoor;
    public MovingPlatform leftDoor;

    void Update()
    {
        if (KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead)
        {
            Destroy(GameObject.FindGameObjectWithTag("BossSlime"));
            rigthDoor.ResetPositionWhenPlayerRespawns = true;
            leftDoor.ResetPositionWhenPlayerRespawns = true;
            KingVariables._skillController.EnableController();
        }
    }

   
}
