/*
 * AI action that aims the arms at the king, fires the fingers straight ahead, then pulls them
 * back, repeating while its state is active. Aim keeps _aim set for aimTime so PerformAction turns
 * the arms each frame. StartShoot runs one Shoot per finger for shootTime, then one Reload per
 * finger, and waits on the shared _reloadsEnded counter. After that it either aims again or
 * returns the arms. Leaving the state while aiming cancels the cycle at once; leaving while
 * shooting lets it finish.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class VoidWalkerFingersController : AIAction
{
    [Header("Aim Settings")]
    [SerializeField] private float aimTime;
    [SerializeField] private float armsRotationSpeed;
    [SerializeField] private Transform[] arms;
    
    [Header("Shoot Settings")]
    [SerializeField] private float shootTime;
    [SerializeField] private float reloadTime;
    [SerializeField] private float fingerSpeed;
    [SerializeField] private CorgiController[] fingers;
    
    private Character _character;
    private Quaternion[] _armsInitRotation;
    private Vector3[] _fingersInitPosition;
    private bool _onCycle;
    private bool _onState;
    private bool _aim;
    private bool _shoot;
    private int _reloadsEnded;

    private void Awake()
    {
        _character = GetComponent<Character>();
    }

    protected override void Start()
    {
        base.Start();
        
        _armsInitRotation = new Quaternion[arms.Length];
        // Only arm rotations are stored here; finger start positions are filled in at the start of
        // each shot.
        _fingersInitPosition = new Vector3[fingers.Length];

        for (var i = 0; i < arms.Length; i++)
        {
            _armsInitRotation[i] = arms[i].rotation;
        }
    }

    public override void OnEnterState()
    {
        _onState = true;

        if (!_onCycle)
        {
            // StopAllCoroutines also ends any ReturnArms left running from an earlier exit, so it
            // stops turning the arms back while they aim.
            StopAllCoroutines();
            _onCycle = true;
            StartCoroutine(Aim());
        }
    }

    public override void OnExitState()
    {
        // Only the aiming phase is cut short. During shooting _aim is false, so the shot and
        // reload finish and StartShoot then sees _onState is false.
        if (_aim)
        {
            StopAllCoroutines();
            StartCoroutine(ReturnArms());
            _onCycle = false;
        }
        
        _onState = false;
    }

    public override void PerformAction()
    {
        if (_aim)
        {
            foreach (var arm in arms)
            {
                var initRotation = arm.rotation;
                var direction = KingVariables._theKing.transform.position - arm.position;

                Quaternion aimRotation;

                // The target angle is the signed z angle from the arm's rest direction (right or
                // left, depending on facing) to the king. Each arm turns toward it by at most
                // armsRotationSpeed degrees per second.
                if (_character.IsFacingRight)
                {
                    aimRotation = Quaternion.AngleAxis(Vector3.SignedAngle(Vector3.right, direction, Vector3.forward), 
                        Vector3.forward);
                }
                else
                {
                    aimRotation = Quaternion.AngleAxis(Vector3.SignedAngle(Vector3.left, direction, Vector3.forward), 
                        Vector3.forward);
                }

                arm.rotation = Quaternion.RotateTowards(initRotation, aimRotation, 
                    armsRotationSpeed * Time.deltaTime);
            }
        }
    }

    IEnumerator Aim()
    {
        _aim = true;
        yield return new WaitForSeconds(aimTime);
        _aim = false;
        
        StartCoroutine(StartShoot());
    }

    IEnumerator StartShoot()
    {
        _shoot = true;
        
        for (var i = 0; i < fingers.Length; i++)
        {
            _fingersInitPosition[i] = fingers[i].transform.position;
        }
        
        var shotCoroutines = new List<Coroutine>();
        
        foreach (var finger in fingers)
        {
            shotCoroutines.Add(StartCoroutine(Shoot(finger)));
        }
        yield return new WaitForSeconds(shootTime);
        
        foreach (var shot in shotCoroutines)
        {
            StopCoroutine(shot);
        }
        yield return null;
        
        // The counter is reset before the reloads start; each Reload adds one, and the wait ends
        // once every finger is back.
        _reloadsEnded = 0;
        
        for (var i = 0; i < fingers.Length; i++)
        {
            StartCoroutine(Reload(fingers[i], _fingersInitPosition[i]));
        }
        yield return new WaitWhile(() => _reloadsEnded < fingers.Length);

        _shoot = false;
        
        if (_onState)
        {
            StartCoroutine(Aim());
        }
        else
        {
            _onCycle = false;
            StartCoroutine(ReturnArms());
        }
    }

    IEnumerator Shoot(CorgiController finger)
    {
        // A finger flies until its controller reports any collision or until StartShoot stops it
        // after shootTime.
        while (!finger.State.HasCollisions)
        {
            if (_character.IsFacingRight)
            {
                finger.transform.position += finger.transform.right * (fingerSpeed * Time.deltaTime);
            }
            else
            {
                finger.transform.position -= finger.transform.right * (fingerSpeed * Time.deltaTime);
            }
            yield return null;
        }
    }

    IEnumerator Reload(CorgiController finger, Vector3 initialPosition)
    {
        var startPosition = finger.transform.position;
        // t grows by deltaTime/reloadTime each frame, so a reloadTime of 0.5 at 60 fps takes about
        // 30 frames. The loop can end before t reaches 1, so the assignment after it sets the
        // exact start point.
        for (var t = 0f; t <= 1; t += Time.deltaTime / reloadTime)
        {
            finger.transform.position = Vector3.Lerp(startPosition, initialPosition, t);
            yield return null;
        }

        finger.transform.position = initialPosition;

        _reloadsEnded++;
    }
    
    IEnumerator ReturnArms()
    {
        int armsEnded;
        do
        {
            armsEnded = 0;
            for (var i = 0; i < arms.Length; i++)
            {
                var arm = arms[i];
                var initRotation = arm.rotation;

                Quaternion desiredRotation;

                if (_character.IsFacingRight)
                {
                    desiredRotation = _armsInitRotation[i];
                }
                else
                {
                    // When facing left the target is the inverse rotation; for a rotation about z
                    // alone, 30 degrees becomes -30.
                    desiredRotation = Quaternion.Inverse(_armsInitRotation[i]);
                }
                    
                // Within one degree the arm snaps to the target and counts as done. The loop ends
                // when all arms are done, or earlier if the state is entered again.
                if (Quaternion.Angle(arm.rotation, desiredRotation) > 1f)
                {
                    arm.rotation = Quaternion.RotateTowards(initRotation, desiredRotation, 
                        armsRotationSpeed * Time.deltaTime);
                }
                else
                {
                    arm.rotation = desiredRotation;
                    armsEnded++;
                }
            }
            yield return null;
        } while (!_onState && armsEnded < arms.Length);
    }
}
