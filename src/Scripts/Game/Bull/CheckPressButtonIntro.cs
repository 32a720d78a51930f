/*
 * On the first button press from player 0 while the king's animator is Sleeping, wakes the king,
 * resets the skill controller's idle time, zooms the camera, shows the HUD, hides the prompt and
 * clears the intro freeze. Once Sleeping is false, further presses do nothing.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using Rewired;
using Scripts.Controller;
using UnityEngine;

public class CheckPressButtonIntro : MonoBehaviour
{
    public SkillController _skillController;
    public Animator _kingAnim;
    public GameObject _txtButton;
    public Animator _hudAnimator;

    private Player _player;

    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);
    }

    private void Update()
    {
        if (_player.GetAnyButtonDown() && _kingAnim.GetBool("Sleeping"))
        {
            _skillController._idleTime = Time.time;
            _kingAnim.SetBool("Sleeping", false);
            ProCamera2D.Instance.Zoom(10, 4, EaseType.EaseInOut);
            _hudAnimator.SetBool("Show", true);
            _txtButton.SetActive(false);
            GameManager.Instance.introFreeze = false;
        }
    }
}
