/*
 * Runs a slime boss fight as a chain of coroutines driven by landings. Start waits half a second
 * and sends the boss jumping to the far corner. From then on, each time the controller reports a
 * touchdown, Update starts Landing, which picks the next step from _jumpCounter and the phase
 * flags. After a corner landing the boss turns inward and AttackChoice rolls one of three attacks:
 * a jump at the player, repeated spit shots or acid rain. Spit and rain loop straight back into
 * AttackChoice, while jumps return through Landing. Once health falls to half, the flags route the
 * boss into a last jump toward splitPosition, after which two smaller slimes replace it.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = System.Diagnostics.Debug;
using Object = System.Object;
using Random = UnityEngine.Random;

public class NewBossSlimeController : MonoBehaviour
{
    /// <summary>
    /// These are phase flags. mustJumpToCenter asks the next landing to head for splitPosition.
    /// stopJumping makes sure AttackChoice starts that jump only once. killMeNow, set by
    /// JumpToCenter, makes the following landing run DeathAndSplit.
    /// </summary>
    public bool mustJumpToCenter;
    public bool stopJumping;
    public bool killMeNow;

    /// <summary>
    /// Holds the number (1 to 3) of the attack AttackChoice picked last. It starts at 0, so the
    /// first roll may be any attack.
    /// </summary>
    public int lastAttack;
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorSpit = Animator.StringToHash("Spit");

    [Header("Settings")] 
    public float maxHorizontalForce = 5f;

    /// <summary>
    /// Copied into characterJump.JumpHeight in Start, so changing it after Start does not affect
    /// the jump.
    /// </summary>
    public float jumpForce = 9f;
    public float spawnTime = 0.15f;
    public int numberOfShots = 2;
    public int numberOfJumps = 2;
    public float spitSpeed = 200f;

    [Header("Prefabs")] 
    public GameObject fallingBall;
    public GameObject ballSpitRight;
    public GameObject ballSpitLeft;
    public GameObject splitSlimeToLeft;
    public GameObject splitSlimeToRight;
    public GameObject jumpImpact;

    [Header("References")] 
    public Animator animator;
    public SpriteRenderer spriteRenderer;
    public Character character;
    public CharacterJump characterJump;
    public CharacterHorizontalMovement characterHorizontalMovement;
    public CorgiController corgiController;
    public Health health;
    public Material jumpMaterial;

    [Header("Room References")] 
    public Transform leftPosition;
    public Transform rightPosition;
    public Transform splitPosition;
    public Transform jumpImpactPosition;
    public Transform childRightPos;
    public Transform childLeftPos;

    /// <summary>
    /// Fixed from the facing at Start, and every horizontal launch multiplies by _direction.x, so
    /// launch signs depend on the starting facing. A boss that starts facing left has _direction.x
    /// equal to -1.
    /// </summary>
    private Vector2 _direction;
    /// <summary>
    /// Keeps Landing from running before StartFight has launched the first jump.
    /// </summary>
    private bool _afterInitialJump;
    /// <summary>
    /// Counts the jump attacks made since the last corner jump. JumpAttack raises it, and Landing
    /// resets it once it reaches numberOfJumps.
    /// </summary>
    private int _jumpCounter;
    /// <summary>
    /// Holds the corner the boss last launched toward. It starts at the left, so the first corner
    /// jump goes right.
    /// </summary>
    private Vector3 _actualSide;
    /// <summary>
    /// Divisor that turns a horizontal distance into a share of maxHorizontalForce. For example, a
    /// 17.5-unit gap with maxHorizontalForce 5 gives 2.5.
    /// </summary>
    private float _maxDistance = 35f;
    private Material _initialMaterial;

    private void Start()
    {
        _actualSide = leftPosition.position;
        _direction = character.IsFacingRight? Vector2.right : Vector2.left;
        characterJump.JumpHeight = jumpForce;
        StartCoroutine(StartFight());
        _initialMaterial = spriteRenderer.material;
    }

    private void Update()
    {
        // JustGotGrounded marks the landing frame, so Landing starts once per touchdown.
        if (corgiController.State.JustGotGrounded && _afterInitialJump)
        {
            StartCoroutine("Landing");
        }
    }

    private IEnumerator Landing()
    {
        characterHorizontalMovement.SetHorizontalMove(0);

        //WALK MATERIAL
        spriteRenderer.material = _initialMaterial;
        
        // Audio sources are read by index: 0 for landing, 1 for death, 2 for spit and 3 for acid
        // rain. The object therefore needs at least four sources in that component order.
        GetComponents<AudioSource>()[0].Play();
        
        Instantiate(jumpImpact, jumpImpactPosition.position, Quaternion.identity);
        animator.SetInteger(AnimatorStatus, 2);
        BossSlimeShake();
        // The checks below run after the impact animation, and their order matters: death first,
        // then the center jump, then the jump count.
        yield return new WaitForSeconds(0.42f);

        if (killMeNow)
        {
            StartCoroutine("DeathAndSplit");
            yield break;
        }

        if (mustJumpToCenter)
        {
            stopJumping = true;
            // Stops every running coroutine and the acid-rain invoke, so only the center jump
            // continues.
            StopAllCoroutines();
            CancelInvoke();
            StartCoroutine("JumpToCenter");
            yield break;
        }

        // Worked cycle with numberOfJumps 2: a corner landing has counter 0 and goes to
        // AttackChoice. If AttackChoice picks JumpAttack, the counter becomes 1, and that landing
        // triggers another JumpAttack, making it 2. The landing after that resets the counter to 0
        // and jumps to the other corner.
        if (_jumpCounter == 0)
        {
            StartCoroutine(SearchPlayerAndDecideAttack());
        }

        if (_jumpCounter == numberOfJumps)
        {
            // Resetting before GoingToCorner lets the landing after the corner jump see 0 again.
            // It also makes the range test below fail in this same pass.
            _jumpCounter = 0;
            StartCoroutine("GoingToCorner");
        }

        if (_jumpCounter > 0 && _jumpCounter < numberOfJumps)
        {
            StartCoroutine("SearchPlayerAndJumpAttack");
        }
    }

    private IEnumerator StartFight()
    {
        yield return new WaitForSeconds(0.5f);
        _afterInitialJump = true;
        StartCoroutine("GoingToCorner");
    }

    private IEnumerator GoingToCorner()
    {
        var distanceToLeftCorner = System.Math.Abs(transform.position.x - leftPosition.position.x);
        var distanceToRightCorner = System.Math.Abs(transform.position.x - rightPosition.position.x);
        
        // The boss first moves toward the target side for 0.01 s so it turns around. Then it plays
        // the wind-up (status 1) for 0.389 s before launching.
        if (_actualSide == rightPosition.position)
        {
            if (character.IsFacingRight)
            {
                characterHorizontalMovement.SetHorizontalMove(-1);
            }

            yield return new WaitForSeconds(0.01f);
            characterHorizontalMovement.SetHorizontalMove(0);
            animator.SetInteger(AnimatorStatus, 1);
            yield return new WaitForSeconds(0.389f);
            // Scaled by the distance to the opposite corner and a 1.8 boost. For example, 35 units
            // with maxHorizontalForce 5 gives 5, which becomes 9 after the boost; with
            // _direction.x at -1 the sign sends the boss left.
            float forceToApply = (distanceToLeftCorner / _maxDistance) * maxHorizontalForce;
            characterHorizontalMovement.SetHorizontalMove(forceToApply * _direction.x * 1.8f);
            // Recorded at launch, so later branches already treat the boss as being at the target
            // corner.
            _actualSide = leftPosition.position;
        }
        else
        {
            if (!character.IsFacingRight)
            {
                characterHorizontalMovement.SetHorizontalMove(1);
            }

            yield return new WaitForSeconds(0.01f);
            characterHorizontalMovement.SetHorizontalMove(0);
            animator.SetInteger(AnimatorStatus, 1);
            yield return new WaitForSeconds(0.389f);
            float forceToApply = (distanceToRightCorner / _maxDistance) * maxHorizontalForce;
            characterHorizontalMovement.SetHorizontalMove(forceToApply * -_direction.x * 1.8f);
            _actualSide = rightPosition.position;
        }

        //JUMP MATERIAL
        spriteRenderer.material = jumpMaterial;
        
        // The horizontal move set above stays in effect through the jump until Landing sets it
        // back to 0.
        characterJump.JumpStart();
    }

    private IEnumerator SearchPlayerAndJumpAttack()
    {
        // A one-frame move toward the player turns the boss to face them before the jump attack.
        // WaitForSeconds(0) resumes on a later frame.
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            characterHorizontalMovement.SetHorizontalMove(1);
        }
        else
        {
            characterHorizontalMovement.SetHorizontalMove(-1);
        }

        yield return new WaitForSeconds(0);
        characterHorizontalMovement.SetHorizontalMove(0);
        StartCoroutine("JumpAttack");
    }

    private IEnumerator SearchPlayerAndDecideAttack()
    {
        // After a corner landing the boss faces back into the room: it turns left at the right
        // corner and right at the left corner.
        if (_actualSide == rightPosition.position)
        {
            characterHorizontalMovement.SetHorizontalMove(-1);
        }
        else
        {
            characterHorizontalMovement.SetHorizontalMove(1);
        }

        yield return new WaitForSeconds(0.01f);
        characterHorizontalMovement.SetHorizontalMove(0);
        StartCoroutine("AttackChoice");
    }
    
    private IEnumerator AttackChoice()
    {
        animator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(0.5f);

        // At half health or less the boss is marked for the center jump. It launches here only
        // when grounded and not already committed, and StopAllCoroutines also ends this coroutine,
        // so no attack is rolled. If the boss is airborne, the next Landing acts on the flag
        // instead.
        if (health.CurrentHealth <= health.MaximumHealth/2)
        {
            mustJumpToCenter = true;

            if (!stopJumping && corgiController.State.IsGrounded)
            {
                stopJumping = true;

                CancelInvoke();
                StopAllCoroutines();
                StartCoroutine("JumpToCenter");
            }
        }

        yield return new WaitForSeconds(1f);

        // Rerolls until the result differs from lastAttack, so no attack runs twice in a row.
        var number = MMMaths.RollADice(3);

        while (number == lastAttack)
        {
            number = MMMaths.RollADice(3);
        }

        if (number == 1)
        {
            lastAttack = 1;
            StartCoroutine(JumpAttack());
        }

        if (number == 2)
        {
            lastAttack = 2;
            StartCoroutine(RepeatSpit());
        }

        if (number == 3)
        {
            lastAttack = 3;
            StartCoroutine(AwakeAcidRain());
        }
    }

    private IEnumerator AwakeAcidRain()
    {
        animator.SetInteger(AnimatorStatus, 4);
        yield return new WaitForSeconds(0.5f);

        // The rain lasts 5 seconds. AcidRain is invoked at once and then every spawnTime, giving
        // about 34 balls at the default 0.15 s. The camera shake runs for the same 5 seconds.
        GetComponents<AudioSource>()[3].Play();
        ConstantShakeRain();
        InvokeRepeating("AcidRain", 0, spawnTime);
        yield return new WaitForSeconds(5);
        // CancelInvoke with no name cancels every Invoke on this component, not only AcidRain.
        CancelInvoke();
        StopConstantShaking();
        StartCoroutine("AttackChoice");
    }

    private void AcidRain()
    {
        Vector3 offsetPos;

        // Each ball drops from 14.5 units above the boss, at a random 7 to 42 units sideways on
        // the side the boss faces. This leaves the space right next to the boss clear.
        if (!character.IsFacingRight)
        {
            offsetPos = new Vector3(Random.Range(-7f, -42f), 14.5f, 0);
            Instantiate(fallingBall, transform.position + offsetPos, Quaternion.identity);
            return;
        }

        offsetPos = new Vector3(Random.Range(7f, 42f), 14.5f, 0);
        Instantiate(fallingBall, transform.position + offsetPos, Quaternion.identity);
    }

    private IEnumerator RepeatSpit()
    {
        float time = 1.5f;
        
        // Each shot is a 0.95 s spit animation, the spawn, then a 1.5 s rest, so two shots take
        // about 4.9 s. Leaving early because of mustJumpToCenter skips the call to AttackChoice.
        for (var i = 0; i < numberOfShots; i++)
        {
            animator.SetInteger(AnimatorStatus, 3);
            yield return new WaitForSeconds(0.95f);

            GetComponents<AudioSource>()[2].Play();
            Spit();
            animator.SetInteger(AnimatorStatus, 0);
            yield return new WaitForSeconds(time);
            if (mustJumpToCenter)
            {
                yield break;
            }
        }
        
        StartCoroutine("AttackChoice");
    }

    private void Spit()
    {
        // The same -2 x offset is used for both directions.
        var offsetPos = new Vector3(-2, 0, 0);
        
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            var spit = Instantiate(ballSpitRight, transform.position + offsetPos, Quaternion.identity);
            var ballController = spit.GetComponent<CorgiController>();
            ballController.AddHorizontalForce(spitSpeed);
            
            // A ball that already reports ground contact right after spawning is destroyed at
            // once.
            if (ballController.State.IsGrounded)
            {
                Destroy(spit);
            }
        }
        else
        {
            var spit = Instantiate(ballSpitLeft, transform.position + offsetPos, Quaternion.identity);
            var ballController = spit.GetComponent<CorgiController>();
            ballController.AddHorizontalForce(-spitSpeed);

            if (ballController.State.IsGrounded)
            {
                Destroy(spit);
            }
        }
    }
    
    private IEnumerator JumpAttack()
    {
        // Counted before the jump, so Landing sees the new total.
        _jumpCounter++;
        var targetDistance = System.Math.Abs(transform.position.x - KingVariables._theKing.transform.position.x);
        // Uses the distance to the player at the moment the attack starts; the player can still
        // move during the 0.389 s wind-up.
        float forceToApply = (targetDistance / _maxDistance) * maxHorizontalForce;
        
        animator.SetInteger(AnimatorStatus, 1);
        yield return new WaitForSeconds(0.389f);

        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            // Uses a factor of 2 rather than the corner jump's 1.8. With _direction.x at -1, a
            // player to the right gives a positive move.
            characterHorizontalMovement.SetHorizontalMove(forceToApply * -_direction.x * 2);
        }
        else
        {
            characterHorizontalMovement.SetHorizontalMove(forceToApply * _direction.x * 2);
        }

        //JUMP MATERIAL
        spriteRenderer.material = jumpMaterial;
        
        characterJump.JumpStart();
    }

    private IEnumerator JumpToCenter()
    {
        // Set again so the landing logic stays on the center-jump path, including when Landing
        // starts this jump.
        mustJumpToCenter = true;
        var targetDistance = System.Math.Abs(transform.position.x - splitPosition.position.x);
        float forceToApply = (targetDistance / _maxDistance) * maxHorizontalForce;

        animator.SetInteger(AnimatorStatus, 1);
        yield return new WaitForSeconds(0.389f);

        if (transform.position.x < splitPosition.position.x)
        {
            characterHorizontalMovement.SetHorizontalMove(forceToApply * -_direction.x * 2);
        }
        else
        {
            characterHorizontalMovement.SetHorizontalMove(forceToApply * _direction.x * 2);
        }
        
        // Makes the landing after this jump run DeathAndSplit, which Landing checks before
        // mustJumpToCenter.
        killMeNow = true;
        //JUMP MATERIAL
        spriteRenderer.material = jumpMaterial;
        
        characterJump.JumpStart();
    }

    private IEnumerator DeathAndSplit()
    {
        if (character.IsFacingRight)
        {
            characterHorizontalMovement.SetHorizontalMove(-1);
        }

        yield return new WaitForSeconds(0.01f);
        characterHorizontalMovement.SetHorizontalMove(0);
        animator.SetInteger(AnimatorStatus, 5);
        
        // The death sound and the status 5 animation get 1.75 s before the split.
        GetComponents<AudioSource>()[1].Play();
        
        
        yield return new WaitForSeconds(1.75f);
        // splitSlimeToLeft spawns at childRightPos and splitSlimeToRight at childLeftPos.
        // Destroying this object afterwards also ends all of its coroutines.
        Instantiate(splitSlimeToLeft, childRightPos.position, Quaternion.identity);
        Instantiate(splitSlimeToRight, childLeftPos.position, Quaternion.identity);
        Destroy(this.gameObject);
    }

    private void BossSlimeShake()
    {
        // A short, strong shake for each landing: 0.4 s long with amplitude 8 on both axes.
        Vector2 newVec2 = new Vector2(8f, 8);
        var frecuency = 30;
        var rotationRange = 0.1f;
        var duration = 0.4f;
        var smooth = 0.06f;
        ProCamera2DShake.Instance.Shake(duration, newVec2, frecuency, rotationRange, -1f, new Vector3(), smooth, false);
    }
    
    private void ConstantShakeRain()
    {
        // A weak 5 s shake that matches the acid rain's duration; StopConstantShaking is called
        // when the rain ends.
        Vector2 newVec2 = new Vector2(1f, 1f);
        var frecuency = 100;
        var rotationRange = 0.1f;
        var duration = 5f;
        var smooth = 0.1f;
        ProCamera2DShake.Instance.Shake(duration, newVec2, frecuency, rotationRange, -1f, new Vector3(), smooth, false);
    }

    private void StopConstantShaking()
    {
        ProCamera2DShake.Instance.StopConstantShaking(0.3f);
    }

    private void StopShaking()
    {
        ProCamera2DShake.Instance.StopShaking();
    }
}
