/*
 * Polls Rewired player 0 every frame and plays FBFeedbacks when action 7 is pressed down.
 * _FBInProgress is cleared on each launch, so every press while the script is enabled triggers a
 * play.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Serialization;

public class FBOnKeyPress : MonoBehaviour
{
    private int playerID = 0;
    private Rewired.Player _player;
    private bool _FBInProgress = false; 
    public  MMFeedbacks FBFeedbacks;

    private void Start()
    {
        _player = Rewired.ReInput.players.GetPlayer(playerID);
    }

    private void Update()
    {
        if (_player.GetButtonDown(7) == true && _FBInProgress == false)
        {
            LaunchFB();
        }
    }

    void LaunchFB()
    {
        _FBInProgress = false; 
        FBFeedbacks?.PlayFeedbacks();
    }
}
