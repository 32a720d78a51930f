/*
 * Runs a rotating dial puzzle. While enabled, horizontal input turns a circle one button step at a
 * time, and the Attack button picks the button at the current index. Picking every index in
 * passwordIndexes opens the portal and saves the StarGate flag; Start reads that flag on later
 * loads to show the gate solved and make Enable do nothing. A wrong pick clears the lit buttons,
 * spins the circle five turns with DOTween and rebuilds the index where it stops, with _wrong
 * blocking input meanwhile. Enable freezes the King, and Disable, bound to Jump, unfreezes him.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.Feedbacks;
using Rewired;
using UnityEngine;

public class StarGateController : MonoBehaviour
{
    /// <summary>
    /// Buttons sit evenly around the circle; each one's first child is its lit marker.
    /// </summary>
    [SerializeField] private Transform[] buttons = Array.Empty<Transform>();
    [SerializeField] private float rotateSpeed;
    /// <summary>
    /// The order of picks does not matter; every index here must be picked.
    /// </summary>
    [SerializeField] private int[] passwordIndexes;

    [Header("References")] 
    [SerializeField] private Transform circle;
    [SerializeField] private BoxCollider2D flowchartCollider;
    [SerializeField] private ParticleSystem dustParticles;
    [SerializeField] private Animator portalAnimator;
    
    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks rotateToLeftFeedbacks;
    [SerializeField] private MMFeedbacks rotateToRightFeedbacks;
    [SerializeField] private MMFeedbacks wrongButtonFeedbacks;
    [SerializeField] private MMFeedbacks correctButtonFeedbacks;
    [SerializeField] private MMFeedbacks correctPasswordFeedbacks;
    [SerializeField] private MMFeedbacks alreadyActiveFeedbacks;

    private Player _player;
    private bool _alreadyActive;
    private bool _enabled;
    private bool _wrong;
    /// <summary>
    /// Degrees per button; 8 buttons give 45.
    /// </summary>
    private float _angleStep;
    private int _buttonIndex;
    private float _targetAngle;
    /// <summary>
    /// Stick input is ignored until this time; each step pushes it 0.2 s ahead, so a held stick
    /// moves five buttons per second.
    /// </summary>
    private float _nextMoveTime;
    private static readonly int AnimatorOpen = Animator.StringToHash("Open");
    /// <summary>
    /// Re-picking a lit button adds its index again, so duplicates can occur.
    /// </summary>
    private readonly List<int> _buttonsSelected = new List<int>();
    private static readonly int AnimatorActive = Animator.StringToHash("Active");

    private void Awake()
    {
        _player = ReInput.players.GetPlayer(0);     
        _angleStep = 360f / buttons.Length;   
    }

    private void Start()
    {
        if (ESAsync.Load<bool>("StarGate"))
        {
            _alreadyActive = true;
            portalAnimator.SetBool(AnimatorActive, true);
            foreach (var t in passwordIndexes)
            {
                buttons[t].GetChild(0).gameObject.SetActive(true);
            }
            alreadyActiveFeedbacks?.PlayFeedbacks();
        }
    }

    [NaughtyAttributes.Button]
    public void Enable()
    {
        StartCoroutine(EnableCoroutine());
    }

    IEnumerator EnableCoroutine()
    {
        if (_enabled || _alreadyActive) yield break;
        _enabled = true;
        FreezeKingScript.FreezeKingStatic();
    }

    [NaughtyAttributes.Button]
    public void Disable()
    {
        StartCoroutine(DisableCoroutine());
    }

    IEnumerator DisableCoroutine()
    {
        // The King is unfrozen one frame after the flag drops, and the flowchart collider returns
        // one second after that.
        if (!_enabled) yield break;
        _enabled = false;
        yield return null;
        FreezeKingScript.UnFreezeKingStatic();
        yield return new WaitForSeconds(1);

        flowchartCollider.enabled = true;
    }

    private void Update()
    {
        // Returning before the RotateTowards at the end also leaves the DOTween spin free to turn
        // the circle.
        if (!_enabled || _wrong) return;
        if (_player.GetButtonDown("Jump")) Disable();
        if (_nextMoveTime <= Time.time)
        {
            float x = _player.GetAxis("Move Horizontal");
            if (x > 0.4f)
            {
                // Wraps forward: with 8 buttons, index 7 becomes 0.
                _buttonIndex = ++_buttonIndex % buttons.Length;
                _targetAngle = _buttonIndex * _angleStep;
                dustParticles.Play();
                _nextMoveTime = Time.time + 0.2f;
                if (rotateToRightFeedbacks && !rotateToRightFeedbacks.IsPlaying)
                {
                    rotateToLeftFeedbacks?.StopFeedbacks();
                    rotateToRightFeedbacks?.PlayFeedbacks();
                }
            }
            else if (x < -0.4f)
            {
                // Wraps backward: index 0 jumps to the last button; any other index just drops by
                // one.
                _buttonIndex = _buttonIndex == 0 ? buttons.Length - 1 : --_buttonIndex % buttons.Length;
                _targetAngle = _buttonIndex * _angleStep;
                dustParticles.Play();
                _nextMoveTime = Time.time + 0.2f;
                if (rotateToLeftFeedbacks && !rotateToLeftFeedbacks.IsPlaying)
                {
                    rotateToRightFeedbacks?.StopFeedbacks();
                    rotateToLeftFeedbacks?.PlayFeedbacks();
                }
            }
            else
            {
                dustParticles.Stop();
            }
        }

        if (_player.GetButtonDown("Attack"))
        {
            if (passwordIndexes.Contains(_buttonIndex))
            {
                // The correct-button feedback plays only the first time a button lights.
                if (!buttons[_buttonIndex].GetChild(0).gameObject.activeSelf)
                {
                    correctButtonFeedbacks?.PlayFeedbacks();
                }
                
                buttons[_buttonIndex].GetChild(0).gameObject.SetActive(true);
                _buttonsSelected.Add(_buttonIndex);
                // Solved once every password index has been picked at least once; for example,
                // password {1,4} succeeds after picks 4 then 1.
                if (passwordIndexes.All(b => _buttonsSelected.Contains(b)))
                {
                    _enabled = false;
                    portalAnimator.SetTrigger(AnimatorOpen);
                    correctPasswordFeedbacks?.PlayFeedbacks();
                    
                    ESAsync.Save("StarGate", true);
                }
            }
            else
            {
                // Update ignores input until the spin's OnComplete clears this.
                _wrong = true;
                _buttonIndex = 0;
                foreach (var i in _buttonsSelected)
                {
                    buttons[i].GetChild(0).gameObject.SetActive(false);
                }
                _buttonsSelected.Clear();
                dustParticles.Play();
                wrongButtonFeedbacks?.PlayFeedbacks();
                // The spin is either +1800 or -1800 degrees (five full turns), picked from a
                // random draw.
                float randomZRotation = UnityEngine.Random.Range(0, buttons.Length) + UnityEngine.Random.value > 0.5f ? 5 * 360 : -5 * 360;
                circle.DORotate(new Vector3(0, 0, randomZRotation), 2, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuad)
                    .OnComplete(() =>
                    {
                        // Five full turns end where the circle started. The cast truncates, so
                        // with 45° steps an angle of 90 gives index 2 and 89.9 gives 1.
                        _buttonIndex = (int)(circle.eulerAngles.z / _angleStep);
                        _targetAngle = _buttonIndex * _angleStep;
                        _wrong = false;
                        dustParticles.Stop();                        
                    });
            }
        }

        if (rotateToLeftFeedbacks && rotateToLeftFeedbacks.IsPlaying || rotateToRightFeedbacks && rotateToRightFeedbacks.IsPlaying)
        {
            // Unity's quaternion == allows a tiny tolerance, so a near-exact arrival stops the
            // rotation sounds.
            if (circle.rotation == Quaternion.AngleAxis(_targetAngle, Vector3.forward))
            {
                rotateToLeftFeedbacks?.StopFeedbacks();
                rotateToRightFeedbacks?.StopFeedbacks();
            }
        }
        // Turns at most rotateSpeed degrees per second, so a 45° step at 180°/s takes 0.25 s.
        circle.rotation = Quaternion.RotateTowards(circle.rotation, Quaternion.AngleAxis(_targetAngle, Vector3.forward), rotateSpeed * Time.deltaTime);
    }
}
