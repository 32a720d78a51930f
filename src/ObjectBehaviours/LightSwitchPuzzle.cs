/*
 * Checks a five-entry sequence fed through SetNextNumber against 4, 1, 9, 3, 6. Four flags count
 * how many entries have been taken. failedCombination latches any mismatch, so nothing is judged
 * until the fifth call, which plays the correct or the wrong feedback. A respawn, arriving either
 * as a CorgiEngine event or through Respawnable, clears all of this state.
 */
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using MoreMountains.Feedbacks;

public class LightSwitchPuzzle : MonoBehaviour, Respawnable, MMEventListener<CorgiEngineEvent>
{
    [SerializeField] private MMFeedbacks correctFeedBack;
    [SerializeField] private MMFeedbacks wrongFeedBack;

    private bool firstNumber;
    private bool secondNumber;
    private bool thirdNumber;
    private bool fourthNumber;

    private bool failedCombination;

    private void ResetPuzzle()
    {
        firstNumber = false;
        secondNumber = false;
        thirdNumber = false;
        fourthNumber = false;
        failedCombination = false;
    }

    public void SetNextNumber(int number)
    {
        // Example: entering 4, 2, 9, 3, 6 latches a failure at the second call, and the wrong
        // feedback plays only on the fifth.
        if (!firstNumber)
        {
            if (number != 4)
                failedCombination = true;

            firstNumber = true;
            return;
        }

        if (!secondNumber)
        {
            if (number != 1)
                failedCombination = true;

            secondNumber = true;
            return;
        }


        if(!thirdNumber)
        {
            if (number != 9)
                failedCombination = true;

            thirdNumber = true;
            return;

        }

        if (!fourthNumber)
        {
            if (number != 3)
                failedCombination = true;

            fourthNumber = true;
            return;
        }

        
        // Once all four flags are set, every further call lands here. Each one is judged as a
        // fifth entry, with any earlier failure still latched, until ResetPuzzle runs.
        if(number != 6)
            failedCombination = true;

        CheckCombination();
        
    }

    private void CheckCombination()
    {
        if (failedCombination)
        {
            wrongFeedBack.PlayFeedbacks();
            return;
        }
        
        correctFeedBack.PlayFeedbacks();
    }

    public void OnMMEvent(CorgiEngineEvent eventType)
    {
        if (eventType.EventType == CorgiEngineEventTypes.Respawn)
        {
            ResetPuzzle();
            
        }
    }

    public void OnPlayerRespawn(CheckPoint checkpoint, Character player)
    {
        ResetPuzzle();
    }
    
    protected virtual void OnEnable()
    {
        // Listening only while enabled means a disabled puzzle neither receives nor resets on
        // respawn events.
        EventRegister.MMEventStartListening<CorgiEngineEvent>(this);
    }
    
    protected virtual void OnDisable()
    {
        EventRegister.MMEventStopListening<CorgiEngineEvent>(this);
    }
}
