/*
 * On start, counts how many of the six saved west tower keys exist and opens that many doors, in
 * array order.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class CheckWestTowerKeys : MonoBehaviour
{
    private int nKeys = 0;
    [SerializeField] private GameObject[] doors;

    void Start()
    {
        if(ESAsync.KeyExists("WOTFWestTowerKeyOne"))
        {
            nKeys++;
        }

        if(ESAsync.KeyExists("WOTFWestTowerKeyTwo"))
        {
            nKeys++;
        }

        if(ESAsync.KeyExists("WOTFWestTowerKeyThree"))
        {
            nKeys++;
        }

        if(ESAsync.KeyExists("WOTFWestTowerKeyFour"))
        {
            nKeys++;
        }

        if(ESAsync.KeyExists("WOTFWestTowerKeyFive"))
        {
            nKeys++;
        }

        if(ESAsync.KeyExists("WOTFWestTowerKeySix"))
        {
            nKeys++;
        }

        // Door i opens when more than i keys exist, by turning child 0 off and child 1 on. With 3
        // keys, doors 0, 1 and 2 open. Only the count matters, not which keys are held.
        for(int i = 0; i < doors.Length; i++)
        {
            if(nKeys > i)
            {
                doors[i].transform.GetChild(0).gameObject.SetActive(false);
                doors[i].transform.GetChild(1).gameObject.SetActive(true);
            }
        }
    }
}
