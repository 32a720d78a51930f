/*
 * Each frame, lowers the global frame-rate cap to fpsMinJump while the king's controller reports
 * no ground below, and restores fpsTarget when it touches ground.
 */
using UnityEngine;

public class FPSLimiter : MonoBehaviour
{
    [SerializeField, Min(1)] private int fpsTarget = 60;
    [SerializeField, Min(1)] private int fpsMinJump = 10;

    void Start()
    {
    }

    private void Update()
    {
        if (!KingVariables._corgiController.State.IsCollidingBelow)
        {
            Application.targetFrameRate = fpsMinJump;
        }
        else
        {
            Application.targetFrameRate = fpsTarget;
        }
    }
}
