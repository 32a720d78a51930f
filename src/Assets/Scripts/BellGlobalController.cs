/*
 * Checks every frame whether four bells were rung in index order 1, 2, 0, 3, with each earlier
 * bell's step still held. On success it plays the door cinematic once.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class BellGlobalController : MonoBehaviour
{
    public BellController[] bellControllers;

    private bool puzzleSolved;

    private bool firstStepDone;
    private bool secondStepDone;
    private bool thirdStepDone;

    public MovingPlatform doorToOpen;

    private bool opened;

    public CinematicDoorDefinitive cinematic;
    
    void Update()
    {
        if(!puzzleSolved)
        {
            firstStepDone = bellControllers[1].bellPressed;

            // A step stays set only while its own bell is pressed; releasing bell 2 or bell 0
            // clears that step. For example, ringing 1 and then 2, but waiting past bell 2's three
            // seconds before ringing 0, fails.
            if(firstStepDone && bellControllers[2].bellPressed)
            {
                secondStepDone = true;
            }

            if(!bellControllers[2].bellPressed)
            {
                secondStepDone = false;
            }

            if(secondStepDone && bellControllers[0].bellPressed)
            {
                thirdStepDone = true;
            }

            if(!bellControllers[0].bellPressed)
            {
                thirdStepDone = false;
            }

            if(thirdStepDone && bellControllers[3].bellPressed)
            {
                puzzleSolved = true;
            }
        }

        if(puzzleSolved)
        {
            if(!opened)
            {
                cinematic.ActiveFreezeTime();
                opened = true;
            }

            // puzzleSolved is cleared every time, while opened keeps the cinematic from playing
            // again.
            puzzleSolved = false;
        }
    }
    
}
