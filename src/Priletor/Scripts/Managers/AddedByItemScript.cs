/*
 * Grants life steal. It saves both flags, enables the CharacterHealing ability on
 * KingVariables._theKing, and takes 30 health only if current health is above 30, so at exactly 30
 * nothing is taken.
 */
using UnityEngine;

public class AddedByItemScript : MonoBehaviour
{
    public void LifeSteal()
    {
        ESAsync.Save("GotLifeSteal", true);
        ESAsync.Save("HaveLifeSteal", true);
        KingVariables._theKing.GetComponent<CharacterHealing>().AbilityPermitted = true;
        if (KingVariables._health.CurrentHealth > 30)
        {
            KingVariables._health.CurrentHealth -= 30;
        }
    }
}
