/*
 * Waits for the first press or release of any button, positive or negative, from Rewired player 0.
 * On that input it plays the MMFeedbacks once, unless the nameSaveFile key exists and holds true.
 * In the editor, Reset attaches an MMFeedbacks component when none is present.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using Rewired;

public class EventOnAnyInput : MonoBehaviour
{
    [SerializeField]
    MMFeedbacks feedbacks;
    
    [SerializeField]
    string nameSaveFile;

    Player _player;

    bool _fired;

    void Start()
    {
        _player = ReInput.players.GetPlayer(0);
    }

    void Reset()
    {
        if (!TryGetComponent(out feedbacks))
        {
            feedbacks = gameObject.AddComponent<MMFeedbacks>();
        }
    }

    void Update()
    {
        if (_fired)
        {
            return;
        }
        
        if (_player.GetAnyButtonDown() || _player.GetAnyButtonUp() || _player.GetAnyNegativeButtonDown() || _player.GetAnyNegativeButtonUp())
        {
            // The flag is set before the save check, so the check runs once per component, even
            // when the feedback is not played.
            _fired = true;
            IfCanPlayFeedback();
        }
    }

    void IfCanPlayFeedback()
    {
        var exists = ESAsync.KeyExists(nameSaveFile);
        var itemSaw = ESAsync.Load(nameSaveFile, false);
        if (!exists || !itemSaw)
        {
            feedbacks?.Initialization();
            feedbacks?.PlayFeedbacks();
        }
    }
}
