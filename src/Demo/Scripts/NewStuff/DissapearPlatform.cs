/*
 * Sets the object's active state from visible and then flips the flag, so each switchState call
 * alternates; Start applies the initial value.
 */
using UnityEngine;

public class DissapearPlatform : MonoBehaviour
{
    public bool visible = true;
    void Start()
    {
        switchState();
    }

    public void switchState()
    {
        if(visible)
        {
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }

        visible = !visible;
    }
} 
