/*
 * Holds the bow's feedback sets and switches between normal and power aiming, with _isActive
 * pairing each StartAim with one CancelAim so repeated calls are ignored. Power aim plays
 * aimPowerFeedback and scales ambient and effect audio with (1, -1), and normal aim plays
 * aimFeedback and scales them with (0.2, 0.2). Cancel always applies (1, -1).
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class Bow : MonoBehaviour
{
    [SerializeField]
    private MMFeedbacks aimFeedback;
    [SerializeField]
    private MMFeedbacks aimPowerFeedback;
    [SerializeField]
    private MMFeedbacks shotFeedback;
    [SerializeField]
    private MMFeedbacks shotPowerFeedback;
    [SerializeField]
    private MMFeedbacks actionFeedback;
    [SerializeField]
    private MMFeedbacks actionEndFeedback;
    [SerializeField]
    private MMFeedbacks changeFeedback;

    private bool _isActive;

    public void StartAim(bool powerFeedback)
    {
        if (_isActive) return;
        
        _isActive = true;

        if (powerFeedback && aimPowerFeedback)
        {
            aimPowerFeedback?.PlayFeedbacks();
            AudioManager.Instance.ScaleAmbient(1, -1f);
            AudioManager.Instance.ScaleSfx(1, -1f);
        }
        else
        {
            aimFeedback?.PlayFeedbacks();
            AudioManager.Instance.ScaleAmbient(0.2f, 0.2f);
            AudioManager.Instance.ScaleSfx(0.2f, 0.2f);
        }
    }

    public void CancelAim(bool powerFeedback)
    {
        if (_isActive == false) return;
        
        _isActive = false;

        // Callers pass the same flag they gave StartAim, so the feedback that was started is the
        // one that gets stopped.
        if (powerFeedback && aimPowerFeedback)
        {
            aimPowerFeedback?.StopFeedbacks();
        }
        else
        {
            aimFeedback?.StopFeedbacks();
        }
            
        AudioManager.Instance.ScaleAmbient(1, -1f);
        AudioManager.Instance.ScaleSfx(1, -1f);
    }

    public MMFeedbacks AimFeedback(bool powerFeedback)
    {
        return powerFeedback && aimPowerFeedback ? aimPowerFeedback : aimFeedback;
    }
    
    public MMFeedbacks ShotFeedback(bool powerFeedback)
    {
        // The power shot feedback is returned only when an aim power feedback is assigned, which
        // keeps the shot choice in step with the aim choice.
        return powerFeedback && aimPowerFeedback ? shotPowerFeedback : shotFeedback;
    }
    
    public MMFeedbacks ActionFeedback => actionFeedback;
    public MMFeedbacks ActionEndFeedback => actionEndFeedback;
    public MMFeedbacks ChangeFeedback => changeFeedback;
}
