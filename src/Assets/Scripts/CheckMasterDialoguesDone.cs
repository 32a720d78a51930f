/*
 * Turns off this object's box collider once quests 29, 30 and 31 each have a saved index above 2;
 * missing keys load as 0. Check can be called again when progress changes.
 */
using UnityEngine;

public class CheckMasterDialoguesDone : MonoBehaviour
{
    void Start()
    {
        Check();
    }

    public void Check()
    {
        var index1 = ESAsync.Load("Quest.Quest29", 0);
        var index2 = ESAsync.Load("Quest.Quest30", 0);
        var index3 = ESAsync.Load("Quest.Quest31", 0);

        if(index1 > 2 && index2 > 2 && index3 > 2)
        {
            GetComponent<BoxCollider2D>().enabled = false;
        }
    }
}
