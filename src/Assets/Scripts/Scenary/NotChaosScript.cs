/*
 * Two public methods hide or show this object by deactivating or reactivating it.
 */
using UnityEngine;

public class NotChaosScript : MonoBehaviour
{

    public void swapWoldToChaos()
    {
        
        
        gameObject.SetActive(false);
        
    }

    public void swapWoldToNormal()
    {
        
        gameObject.SetActive(true);
    }
}
