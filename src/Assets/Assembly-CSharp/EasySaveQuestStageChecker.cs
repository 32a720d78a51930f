/*
 * At Awake, shows or hides this object by comparing one quest's saved stage with stage, passing -1
 * as the fallback when that quest key is unsaved. With disableIfMatch set, the object is hidden on
 * a match; otherwise it is hidden on any mismatch.
 */
using UnityEngine;

public class EasySaveQuestStageChecker : MonoBehaviour
{
    [SerializeField]
    QuestManager.QuestId questId;
    
    [SerializeField]
    int stage;
    
    [SerializeField]
    bool disableIfMatch;
    
    void Awake()
    {
        if (disableIfMatch)
        {
            if (ESAsync.Load("Quest." + questId.ToString(), -1) == stage)
            {
                gameObject.SetActive(false);
            }
            
            // Returns here so the mismatch rule below cannot also apply in match mode.
            return;
        }
        
        if (ESAsync.Load("Quest." + questId.ToString(), -1) != stage)
        {
            gameObject.SetActive(false);
        }
    }
}
