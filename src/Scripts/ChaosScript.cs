using UnityEngine.Rendering;
using MoreMountains.Feedbacks;
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;

public class ChaosScript : MonoBehaviour
{
    //the behaviour of the objects that appear when you move to the chaos world, by now we are going to use the SetActive

    public void swapWoldToChaos()
    {
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Deactivating also stops this object's coroutines and updates until it is swapped back to the
    /// chaos world.
    /// </summary>
    public void swapWoldToNormal()
    {
        this.gameObject.SetActive(false);
    }

}
