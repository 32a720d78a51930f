/*
 * Moves a character between numbered scene positions using save keys named "WisemanPosition" plus
 * the position number. A jumper instance stays active only if the key for its own scene position
 * exists. RollRandomPosition acts once per instance. It removes this scene's key, saves a
 * different random position, and runs a Flowchart block chosen from a saved jump count.
 */
using UnityEngine;
using Fungus;
using NaughtyAttributes;

public class WisemanPuzzleScript : MonoBehaviour
{
    [SerializeField]private int totalPositions;
    [SerializeField]private int scenePositionNumber;
    [SerializeField]private Flowchart randomsFlowchart;
    [SerializeField]private bool itsJumper = true;
    
    private int number;
    private bool _talked;

    private void Start()
    {
        if(itsJumper && !ESAsync.KeyExists("WisemanPosition" + scenePositionNumber.ToString()))
        {
            gameObject.SetActive(false);
        }
    }

    [Button()]
    public void RollRandomPosition()
    {
        // Later calls on the same instance return at once, so each instance rolls at most once.
        if(_talked)
        {
            return;
        }
        _talked = true;
        if(ESAsync.KeyExists("WisemanPosition" + scenePositionNumber.ToString()))
        {
            ESAsync.DeleteKey("WisemanPosition" + scenePositionNumber.ToString());
        }
        do
        {
            // The upper bound is exclusive, so totalPositions 4 gives 0 to 3, redrawn until it
            // differs from this scene's number.
            number = Random.Range(0, totalPositions);
        } while (number == scenePositionNumber);
        ESAsync.Save("WisemanPosition" + number.ToString(), true);
        // The first roll only stores a count of 0 and runs no block. The next roll runs Random1
        // and stores 1, the one after runs Random2, and from count 2 onward Random3 runs.
        if(ESAsync.KeyExists("WisemanJumped"))
        {
            if(ESAsync.Load("WisemanJumped", 0) == 0)
            {
                randomsFlowchart.ExecuteBlock("Random1");
            }
            else if(ESAsync.Load("WisemanJumped", 0) == 1)
            {
                randomsFlowchart.ExecuteBlock("Random2");
            }
            else
            {
                randomsFlowchart.ExecuteBlock("Random3");
            }
            ESAsync.Save("WisemanJumped", ESAsync.Load("WisemanJumped", 0) + 1);
        }
        else
        {
            ESAsync.Save("WisemanJumped", 0);
        }
    }
}
