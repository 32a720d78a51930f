/*
 * At Start, for each direct child whose name exists as a save key, enables or disables its
 * SpriteRenderer from the stored bool and logs it. Children without a key keep their current
 * state.
 */
using UnityEngine;

public class MapInterestPointsActivator : MonoBehaviour
{
    void Start()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
           if(ESAsync.KeyExists(transform.GetChild(i).name))
            {
                Debug.Log(transform.GetChild(i).name + " " + ESAsync.Load(transform.GetChild(i).name, false));
                transform.GetChild(i).gameObject.GetComponent<SpriteRenderer>().enabled = ESAsync.Load(transform.GetChild(i).name, false);
            }
        }
    }

}
