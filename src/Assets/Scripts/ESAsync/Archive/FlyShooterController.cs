/*
 * Drives a flying enemy that shoots from above the player, steering through two child objects made
 * in Awake: a tracker whose right axis points where the enemy should go and an oscillator one unit
 * out that swings around it. Each Action call faces the player, swings the oscillator, flies
 * toward it and, unless a shot is being prepared, picks by distance between shooting, retreating
 * and closing in. PrepareShoot and AfterShoot hold _loadingShoot until the shot sequence ends. On
 * exit the coroutines stop and Idle starts; NoAction then spins the tracker so the enemy loops,
 * and it can return home once off-screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

[RequireComponent(typeof(AIBrain))]
[RequireComponent(typeof(Character))]
[RequireComponent(typeof(CharacterFly))]
[RequireComponent(typeof(DetectorLineAeternum))]
public class FlyShooterController : IController
{
    [Header("Configuration")]
    [SerializeField]
    private bool startInIdle;
    [SerializeField]
        private bool goHome;
        [SerializeField]
        private float goHomeTime = 5f;

        [Header("Fly Configuration")]
        [SerializeField]
        private float flySpeed = 2f;
        [SerializeField]
        private float flyAwaySpeed = 3f;
        [SerializeField]
        private float flyTime = 2f;
        [SerializeField]
        private float flyAwayTime = 3f;
        [SerializeField]
        private float idleTime = 5f;
        [SerializeField]
        private float idleSpeed = 2f;

        [Header("Action Distances")]
        [SerializeField]
        private float minDistance = 8f;
        [SerializeField]
        private float maxDistance = 15f;

        [Header("Oscillator Configuration")]
        [SerializeField]
        private float oscillatorSpeed = 50f;
        [SerializeField]
        private float oscillatorAngle = 90f;
        [SerializeField]
        private float oscillatorIdleSpeed = 90f;

        [Header("References")]
        [SerializeField]
        private LayerMask shootObstaclesLayer;
        [SerializeField] 
        private GameObject projectile;
        [SerializeField] 
        private GameObject instantiatePos;

        private AIBrain _aiBrain;
        private Character _character;
        private CharacterFly _characterFly;
        private CorgiController _corgiController;
        private Animator _animator;
        private Renderer[] _renderers;
        private static readonly int AnimatorStatus = Animator.StringToHash("status");

        /// <summary>
        /// Offset from the player the enemy tries to reach before firing: (5, 10) scaled to length
        /// minDistance, about (3.58, 7.16) with the default 8; the left side uses it with x
        /// negated.
        /// </summary>
        private Vector3 _shootPosition;
        private GameObject _tracker;
        private GameObject _oscillator;
        private int _oscillatorDirection = 1;
        private Coroutine _enableCollisionsCoroutine;
        private Coroutine _enableModelFlippingCoroutine;
        private Vector3 _initialPosition;
        private bool _returnedToHome;

        private bool _topLeft;
        private bool _topRight;
        /// <summary>
        /// True from the start of PrepareShoot until the shot sequence finishes or is abandoned;
        /// while set, Action makes no new distance choice.
        /// </summary>
        private bool _loadingShoot;
        /// <summary>
        /// While set, Action skips FindPlayer, so the facing stays fixed during the shot.
        /// </summary>
        private bool _shooting;
        /// <summary>
        /// While set, Action stops steering and NoAction loops the enemy instead.
        /// </summary>
        private bool _idling;
        
        private Coroutine _idlingCoroutine;

        protected override void Awake()
        {
            _aiBrain = GetComponent<AIBrain>();
            _character = GetComponent<Character>();
            _characterFly = GetComponent<CharacterFly>();
            _corgiController = GetComponent<CorgiController>();
            _animator = GetComponent<Animator>();
            _renderers = GetComponentsInChildren<Renderer>();

            // The tracker sits at the enemy's own position; its rotation sets the travel
            // direction.
            _tracker = new GameObject("Tracker");
            _tracker.transform.SetParent(transform);
            _tracker.transform.localPosition = Vector3.zero;
            
            // One unit along the tracker's local x, so the direction from the enemy to the
            // oscillator is the tracker's right axis plus the current swing.
            _oscillator = new GameObject("Oscillator");
            _oscillator.transform.SetParent(_tracker.transform);
            _oscillator.transform.localPosition = _tracker.transform.localPosition + Vector3.right;

            _shootPosition = new Vector3(5, 10).normalized * minDistance;
        }

        protected override void Start()
        {
            _initialPosition = transform.position;

            // Otherwise Idle first begins on OnControllerExit.
            if (startInIdle) 
                _idlingCoroutine = StartCoroutine(Idle());
        }

        private void MoveOscillator()
        {
            // RotateAround also turns the oscillator, so its local z angle equals its position on
            // the arc around the tracker.
            _oscillator.transform.RotateAround(_tracker.transform.position, Vector3.forward, _oscillatorDirection *
                oscillatorSpeed * Time.deltaTime);

            var z = _oscillator.transform.localRotation.eulerAngles.z;

            // Euler z is read in 0..360, so a negative swing shows above 180; with oscillatorAngle
            // 90 the direction flips past 45 going up and below 315 going down, keeping the swing
            // within about ±45 degrees.
            if (_oscillatorDirection > 0 && z > oscillatorAngle / 2 && z < 180)
            {
                _oscillatorDirection = -1;
            }
            else if (_oscillatorDirection < 0 && z < 360 - oscillatorAngle / 2 && z > 180)
            {
                _oscillatorDirection = 1;
            }
        }

        public override void OnControllerEnter()
        {
            // Entering ends idling at once so Action steers again.
            if (_idlingCoroutine != null)
            {
                StopCoroutine(_idlingCoroutine);
                _idlingCoroutine = null;
                _idling = false;
            }

            if (_enableModelFlippingCoroutine != null)
            {
                StopCoroutine(_enableModelFlippingCoroutine);
                _enableModelFlippingCoroutine = null;
            }

            // Facing is set explicitly by FindPlayer while this controller is active.
            _character.FlipModelOnDirectionChange = false;
        }

        public override void OnControllerExit()
        {
            // Stopping every coroutine can cut a shot short, so _loadingShoot is cleared by hand
            // and the collision handle dropped; model flipping returns after one second.
            StopAllCoroutines();
            _enableModelFlippingCoroutine = StartCoroutine(EnableModelFlipping());
            _enableCollisionsCoroutine = null;
            _loadingShoot = false;
            _idlingCoroutine = StartCoroutine(Idle());
        }

        public override void Action()
        {
            _character.FlipModelOnDirectionChange = false;
            
            if (!_shooting) 
                FindPlayer();
            
            MoveOscillator();
            
            if (!_idling)
            {
                var flyDirection = (_oscillator.transform.position - transform.position).normalized;
                _characterFly.SetHorizontalMove(flyDirection.x);
                _characterFly.SetVerticalMove(flyDirection.y);
            }


            if (!_loadingShoot)
            {
                CalculateDistance();
            }
        }

        public override void NoAction()
        {
            // The tracker turns at oscillatorIdleSpeed degrees per second, so following the
            // oscillator makes the enemy fly in loops.
            if (_idling)
            {
                _tracker.transform.rotation *= Quaternion.AngleAxis(oscillatorIdleSpeed * Time.deltaTime, Vector3.forward);
                FlyToPoint(_oscillator.transform.position);
            }
        }

        private void FindPlayer()
        {
            // Faces the player and records the enemy's side; being exactly level on x counts as
            // the left side.
            if (transform.position.x > KingVariables._theKing.transform.position.x)
            {
                _topRight = true;
                _topLeft = false;
                _character.Face(Character.FacingDirections.Left);
            }
            else
            {
                _topRight = false;
                _topLeft = true;
                _character.Face(Character.FacingDirections.Right);
            }
        }

        private void CalculateDistance()
        {

            var distance = Vector3.Distance(transform.position, KingVariables._theKing.transform.position);

            // Within [minDistance, maxDistance] (8 to 15 by default) a shot is prepared, closer
            // the enemy retreats, farther it closes in. Only PrepareShoot sets _loadingShoot, so
            // the other two are chosen again next frame.
            if (distance >= minDistance && distance <= maxDistance)
            {
                StartCoroutine(PrepareShoot());
                return;
            }

            if (distance < minDistance)
            {
                StartCoroutine(FlyAway());
                return;
            }

            StartCoroutine(FlyToPlayer());

        }
        
        private IEnumerator PrepareShoot()
        {
            
            FindPlayer();
            
            _loadingShoot = true;

            _characterFly.FlySpeed = flySpeed;

            // Aims at a point on the enemy's side above the player: the player plus the shoot
            // offset, pushed 2 units further out along it.
            if (_topLeft)
            {
                var backDirection = new Vector3(-_shootPosition.x, _shootPosition.y, _shootPosition.z);
                var aimPosition =
                    (KingVariables._theKing.transform.position + backDirection + backDirection.normalized * 2 -
                     transform.position).normalized;
                _tracker.transform.right = aimPosition;
            }
            else if (_topRight)
            {
                var aimPosition =
                    (KingVariables._theKing.transform.position + _shootPosition + _shootPosition.normalized * 2 -
                     transform.position).normalized;
                _tracker.transform.right = aimPosition;
            }

                // After flyTime the shot goes ahead only if the enemy is more than about 3.58 to
                // the side and 7.16 above the player with the defaults.
                yield return new WaitForSeconds(flyTime);

                if (Mathf.Abs(transform.position.x - KingVariables._theKing.transform.position.x) > _shootPosition.x
                    && transform.position.y - KingVariables._theKing.transform.position.y > _shootPosition.y)
                {

                    var distance = Vector3.Distance(KingVariables._theKing.transform.position, transform.position);

                    // Casts toward the player over their exact distance on shootObstaclesLayer
                    // only; no hit means a clear line.
                    var hit = Physics2D.Raycast(transform.position,
                        (KingVariables._theKing.transform.position - transform.position).normalized, distance,
                        shootObstaclesLayer);

                    if (!hit || !hit.collider)
                    {
                        // Speed 0 holds the enemy still while status 1 plays the attack animation;
                        // the projectile spawns 0.59 seconds later.
                        _shooting = true;

                        _characterFly.FlySpeed = 0;
                        
                        GetComponent<Animator>().SetInteger(AnimatorStatus, 1);
                        
                        yield return new WaitForSeconds(0.59f);
                        
                        Shooting();
                        
                        _shooting = false;
                    }
                    else
                    {
                        // With the line blocked the enemy aims at the mirrored spot on the other
                        // side, flies for twice flyTime, then lets Action choose again.
                        if (_topLeft)
                        {
                            var aimPosition = (KingVariables._theKing.transform.position + _shootPosition +
                                               _shootPosition.normalized * 2 - transform.position).normalized;
                            _tracker.transform.right = aimPosition;
                        }
                        else if (_topRight)
                        {
                            var backDirection = new Vector3(-_shootPosition.x, _shootPosition.y, _shootPosition.z);
                            var aimPosition =
                                (KingVariables._theKing.transform.position + backDirection +
                                 backDirection.normalized * 2 -
                                 transform.position).normalized;
                            _tracker.transform.right = aimPosition;
                        }

                        yield return new WaitForSeconds(flyTime * 2f);

                        _loadingShoot = false;
                    }
                }
                else
                {
                    _loadingShoot = false;
                }
        }
        
        private void Shooting()
        {
            Instantiate(projectile, instantiatePos.transform.position, Quaternion.identity);

            StartCoroutine(AfterShoot());
        }
        
        private IEnumerator AfterShoot()
        {
            //Animation time
            yield return new WaitForSeconds(0.33f);

            // After the 0.33 second animation the enemy returns to status 0, regains speed and
            // aims straight at the player; 0.8 seconds later _loadingShoot clears.
            GetComponent<Animator>().SetInteger(AnimatorStatus, 0);
            
            _characterFly.FlySpeed = flySpeed;
            FindPlayer();
            var aimPosition =
                (KingVariables._theKing.transform.position - transform.position).normalized;
            _tracker.transform.right = aimPosition;
            
            yield return new WaitForSeconds(0.8f);
            
            _loadingShoot = false;
        }

        private IEnumerator FlyToPlayer()
        {
            _characterFly.FlySpeed = flySpeed;

            var aimPosition =
                (KingVariables._theKing.transform.position - transform.position).normalized;
            _tracker.transform.right = aimPosition;

            yield return new WaitForSeconds(flyTime);
        }

        private IEnumerator FlyAway()
        {
            _characterFly.FlySpeed = flyAwaySpeed;
            // 135 degrees points up and left, 45 up and right, away from the player on each side,
            // at flyAwaySpeed.
            if (_topLeft)
            {
                _tracker.transform.rotation = Quaternion.Euler(0, 0, 135);
            }
            else if (_topRight)
            {
                _tracker.transform.rotation = Quaternion.Euler(0, 0, 45);
            }

            yield return new WaitForSeconds(flyAwayTime);
        }

        /// <summary>
        /// Waits idleTime per round; if goHome is on and no renderer is visible,
        /// GoToInitialPosition runs to completion before the next round, and the loop ends once it
        /// has sent the enemy home.
        /// </summary>
        private IEnumerator Idle()
        {
            _idling = true;
            _animator.SetInteger(AnimatorStatus, 0);
            ResetOscillatorAngle();
            while (!_returnedToHome)
            {
                yield return new WaitForSeconds(idleTime);

                if (!IsVisibleOnCamera() && goHome)
                    yield return StartCoroutine(GoToInitialPosition());
            }

            // Returning home ends idling, so NoAction stops looping.
            _returnedToHome = false;
            _idling = false;

        }

        private IEnumerator GoToInitialPosition()
        {
            // Teleports only if still unseen after goHomeTime.
            yield return new WaitForSeconds(goHomeTime);

            if (!IsVisibleOnCamera())
            {
                transform.position = _initialPosition;
                _returnedToHome = true;
            }
        }

        private IEnumerator EnableCollisions()
        {
            // A stored handle means a run is already under way, so this one ends.
            if (_enableCollisionsCoroutine != null)
                yield break;

            while (true)
            {
                // Polls every 0.1 seconds and turns collisions back on only once no side reports
                // contact.
                if (!_corgiController.State.IsCollidingAbove &&
                    !_corgiController.State.IsCollidingBelow &&
                    !_corgiController.State.IsCollidingLeft &&
                    !_corgiController.State.IsCollidingRight)
                {
                    _corgiController.CollisionsOn();
                    yield break;
                }

                yield return new WaitForSeconds(0.1f);
            }
        }
        
        private IEnumerator EnableModelFlipping()
        {
            yield return new WaitForSeconds(1f);

            _character.FlipModelOnDirectionChange = true;
        }
        
        
        /// <summary>
        /// True when any child renderer is seen by any camera.
        /// </summary>
        private bool IsVisibleOnCamera() => _renderers.Any(renderer1 => renderer1.isVisible);
        
        private void ResetOscillatorAngle()
        {
            // Puts the oscillator back at the centre of its swing, one unit along the tracker's x.
            _oscillator.transform.localRotation = Quaternion.identity;
            _oscillator.transform.localPosition = _tracker.transform.localPosition + Vector3.right;
        }
        
        private void FlyToPoint(Vector3 flyPoint)
        {
            var flyDirection = (flyPoint - transform.position).normalized;
            _characterFly.SetHorizontalMove(flyDirection.x);
            _characterFly.SetVerticalMove(flyDirection.y);
        }
}
