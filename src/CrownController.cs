/*
 * Flips the parent to match the character's facing each frame, then turns every torch toward an
 * angle picked from player 0's first input axis. Torches turn at most torchSpeed degrees per
 * second toward that angle.
 */
using UnityEngine;
using Rewired;

public class CrownController : MonoBehaviour
{

    [SerializeField] private float torchMaxAngle;
    [SerializeField] private float torchSpeed;
    [SerializeField] private Transform[] torches;

    private Player _player;

    void Start()
    {
        _player = ReInput.players.GetPlayer(0);
    }

    // Update is called once per frame
    void Update()
    {
        CheckDirection();

        CheckTorches();
    }

    void CheckDirection()
    {
        var val = transform.parent.localScale;
        // The sign of x is negated only when it disagrees with facing. For example, a scale of -2
        // while facing right becomes 2, and later frames leave it at 2.
        if (KingVariables._Character.IsFacingRight && val.x < 0 ||
            !KingVariables._Character.IsFacingRight && val.x > 0)
        {
            val.x *= -1;
            transform.parent.localScale = val;
        }
    }

    void CheckTorches()
    {
        var m_angle = 0.0f;
        var rotation = _player.GetAxis(0);

        // Axis values between -0.4 and 0.4 count as neutral and turn the torches back to zero. A
        // value of 0.7 picks torchMaxAngle, and -0.5 picks its negative.
        if(rotation > 0.4f){
            m_angle = torchMaxAngle;
        }else if(rotation < -0.4f){
            m_angle = -torchMaxAngle;
        }
        
        var m_targetRotation = Quaternion.AngleAxis(m_angle, Vector3.forward);

        foreach (var torch in torches)
        {
            torch.rotation =
                Quaternion.RotateTowards(torch.rotation, m_targetRotation, torchSpeed * Time.deltaTime);
        }
    }
}
