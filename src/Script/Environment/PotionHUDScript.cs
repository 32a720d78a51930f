/*
 * Shows one potion icon per maximum load and lights the icons up to the current load count. Start
 * waits a frame and then calls Init, which sets which icons are visible. Update then lights the
 * icons each frame.
 */
using System.Collections;
using Scripts.Controller;
using UnityEngine;

public class PotionHUDScript : MonoBehaviour
{
    private SkillController _skillController;
    [SerializeField] private Animator[] potionAnimatorList;

    private bool _initDone;

    private IEnumerator Start()
    {
        // Init runs one frame after Start, not during it.
        yield return null;
        Init();
    }
    
    public void Init()
    {
        // Saves a default of one maximum load when none is stored.
        if (!ESAsync.KeyExists("PotionMaxLoads")) ESAsync.Save("PotionMaxLoads", 1);
        _skillController = KingVariables._skillController;
        
        for (var i = 0; i < potionAnimatorList.Length; i++)
        {
            // With 2 maximum loads saved, icons 0 and 1 are shown and the rest hidden.
            if (ESAsync.Load("PotionMaxLoads", 0) > i)
            {
                potionAnimatorList[i].gameObject.SetActive(true);
            }
            else
            {
                potionAnimatorList[i].gameObject.SetActive(false);
            }
        }

        _initDone = true;
    }

    private void Update()
    {
        if (!_initDone) return;
        if (_skillController == null) return;
        
        // Loops to the skill controller's maximum, not the array length; icon i is on when i is
        // below the current loads, e.g. 1 of 2 lights only icon 0.
        for (var i = 0; i < _skillController.potionMaxLoads; i++) 
            potionAnimatorList[i].SetBool("On", i < _skillController.potionCurrentLoads);
    }
}
