/*
 * Reveals collected monolith fragments while the save key "IntroEmperorDone" does not exist.
 * CheckMonoliths asks ESAsync which keys exist and activates each fragment whose collected key is
 * present. It also writes a matching "Used" key so each reveal happens once. DisableMonoliths
 * hides all four fragments and the base together.
 */
using UnityEngine;

public class MonolithScript : MonoBehaviour
{
    [SerializeField]
    private GameObject monolithFragment1;
    [SerializeField]
    private GameObject monolithFragment2;
    [SerializeField]
    private GameObject monolithFragment3;
    [SerializeField]
    private GameObject monolithFragment4;
    [SerializeField]
    private GameObject monolithFragmentBase;

    /// <summary>
    /// A fragment is shown only when three things hold: its collected key exists, its Used key is
    /// absent, and its object is inactive. The Used key is saved before activation, so a fragment
    /// hidden later by DisableMonoliths is not shown again by another call.
    /// </summary>
    public void CheckMonoliths()
    {
        if (!ESAsync.KeyExists("IntroEmperorDone"))
        {
            if (ESAsync.KeyExists("MonolithFragment1") && !ESAsync.KeyExists("MonolithFragment1Used") && !monolithFragment1.activeSelf)
            {
                ESAsync.Save("MonolithFragment1Used", true);
                monolithFragment1.SetActive(true);
            }

            if (ESAsync.KeyExists("MonolithFragment2") && !ESAsync.KeyExists("MonolithFragment2Used") && !monolithFragment2.activeSelf)
            {
                ESAsync.Save("MonolithFragment2Used", true);
                monolithFragment2.SetActive(true);
            }

            if (ESAsync.KeyExists("MonolithFragment3") && !ESAsync.KeyExists("MonolithFragment3Used") && !monolithFragment3.activeSelf)
            {
                ESAsync.Save("MonolithFragment3Used", true);
                monolithFragment3.SetActive(true);
            }

            if (ESAsync.KeyExists("MonolithFragment4") && !ESAsync.KeyExists("MonolithFragment4Used") && !monolithFragment4.activeSelf)
            {
                ESAsync.Save("MonolithFragment4Used", true);
                monolithFragment4.SetActive(true);
            }
        }
    }

    public void DisableMonoliths()
    {
        monolithFragment1.SetActive(false);
        monolithFragment2.SetActive(false);
        monolithFragment3.SetActive(false);
        monolithFragment4.SetActive(false);
        monolithFragmentBase.SetActive(false);
    }
}
