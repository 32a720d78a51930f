/*
 * On start, sets the furnace animator's status to 3 when a save key is configured and that key
 * exists.
 */
using UnityEngine;

public class ChangeAnimatorFurnace : MonoBehaviour
{
    public string arenaDoneString;

    private Animator furnaceAnimator;

    private void Awake()
    {
        furnaceAnimator = GetComponent<Animator>();
    }

    void Start()
    {
        if(!string.IsNullOrEmpty(arenaDoneString) && ESAsync.KeyExists(arenaDoneString))
        {
            furnaceAnimator.SetInteger("status", 3);
        }
    }
}
