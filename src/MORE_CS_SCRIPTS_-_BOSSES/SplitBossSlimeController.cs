/*
 * Runs a slime boss fight as a chain of coroutines that moves on each time the slime lands. Awake
 * sets the jump height, makes the boss invulnerable for 5 s, and after 1 s starts goingToCorner,
 * which jumps toward the corner chosen by the object's name. On each landing, Update runs landing,
 * which uses jumpCounter to pick the next step: choose an attack, jump at the King again, or go
 * back to the corner. attackChoice picks a jump attack, a spit volley or acid rain, never the same
 * one twice in a row. At half health or less the boss ends in DeathAndSplit, which spawns two
 * smaller slimes and destroys this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class SplitBossSlimeController : MonoBehaviour
{
    
    /// <summary>
    /// Stays false for the first second after Awake; until then Update ignores landings.
    /// </summary>
    private bool afterInitialJump;
    /// <summary>
    /// The horizontal distance that maps to exactly maxHorizontalForce in jump calculations; longer
    /// distances scale the force above it.
    /// </summary>
    private float maxDistance = 35f;
    public float maxHorizontalForce = 5f;
     
    /// <summary>
    /// Counts jump attacks since the last trip to the corner; landing resets it to 0 when it
    /// reaches numberOfJumps.
    /// </summary>
    private int jumpCounter;
    private Vector3 actualSide;
    public GameObject leftPosition;
    public GameObject rightPosition;
    public GameObject splitSlimeToRight;
    public GameObject splitSlimeToLeft;
    public GameObject JumpImpactPosition;
    /// <summary>
    /// Read once from the facing at Awake and used only as the sign of the jump moves.
    /// </summary>
    Vector2 direction;
    
    public float jumpForce = 9f;

    private SlimeController _slimeController;
    private float distanceToLeftCorner;
    private float distanceToRightCorner;
    private float distanceToCenter;
    private float distanceToTarget;
    public Character _character;
    public CharacterJump _characterJump;
    public CharacterHorizontalMovement _characterHorizontalMovement;
    public CorgiController _corgiController;
    public Health _health;

    public Animator animator;

    public GameObject fallingBall;
    public GameObject ballSpitRight;
    public GameObject ballSpitLeft;

    /// <summary>
    /// Ensures DeathAndSplit is started only once, whether attackChoice or landing triggers it.
    /// </summary>
    public bool stopDeath = false;
    /// <summary>
    /// Set by attackChoice at half health; landing and repeatSpit check it to end the attack chain.
    /// </summary>
    public bool imDeath = false;
    public float spawnTime = 0.15f;
    public int numberOfShots = 2;
    /// <summary>
    /// The last die result (1–3); it starts at 0, so the first roll is never rerolled.
    /// </summary>
    public int lastAttack;
    public int numberOfJumps = 2;
    public float spitSpeed = 200f;

    public GameObject JumpImpact;

    public GameObject SlimeExplosion;
    
    public float impulseY = 15f;
    public float impulseX = 15f;
    void Awake()
    {
        leftPosition = GameObject.Find("LeftPosition");
        rightPosition = GameObject.Find("RightPosition");

        direction = _character.IsFacingRight ? Vector2.right : Vector2.left;
        _characterJump.JumpHeight = jumpForce;
        
        StartCoroutine(startFight()); 
        StartCoroutine(initialInvincibility()); 
    }

    void Update()
    {
        // JustGotGrounded holds only on the frame of touchdown, so landing starts once per
        // landing.
        if (this._corgiController.State.JustGotGrounded && afterInitialJump)
        {
            StartCoroutine("landing");
        }
    }


    public IEnumerator initialInvincibility()
    {
        this._health.Invulnerable = true; 
        yield return new WaitForSeconds(5f);
        this._health.Invulnerable = false; 
    }
        
    public IEnumerator startFight()
    {
        yield return new WaitForSeconds(1);
        afterInitialJump = true;
        StartCoroutine("goingToCorner");
    }

    private IEnumerator goingToCorner()
    {
      
        // The object's name picks the corner: the right-named slime goes to rightPosition and the
        // left-named one to leftPosition. If the name matches neither, no jump starts, so no
        // landing follows.
        if (gameObject.name.Contains("SplitBossSlimeFacingRight"))
        {
            distanceToRightCorner = Math.Abs(transform.position.x - rightPosition.transform.position.x);
            // A one-step move in the corner's direction turns the slime to face it, and is cleared
            // after 0.01 s.
            if(!_character.IsFacingRight)
            {
                _characterHorizontalMovement.SetHorizontalMove(1f);
            }

            yield return new WaitForSeconds(0.01f);
            
            _characterHorizontalMovement.SetHorizontalMove(0f);
            animator.SetInteger("status", 1);
            
            yield return new WaitForSeconds(0.389f);

            // With the corner 17.5 units away: 17.5 / 35 × 5 = 2.5, and with the 1.9 factor the
            // move is 4.75, signed by direction.x.
            float forceToApply = distanceToRightCorner / maxDistance * maxHorizontalForce;
            _characterHorizontalMovement.SetHorizontalMove(forceToApply * direction.x * 1.9f);
            _characterJump.JumpStart();
        }
        
        if (gameObject.name.Contains("SplitBossSlimeFacingLeft"))
        {
            distanceToLeftCorner = Math.Abs(transform.position.x - leftPosition.transform.position.x);
            if(_character.IsFacingRight)
            {
                _characterHorizontalMovement.SetHorizontalMove(1f);
            }

            yield return new WaitForSeconds(0.01f);
            
            _characterHorizontalMovement.SetHorizontalMove(0f);
            animator.SetInteger("status", 1);
            
            yield return new WaitForSeconds(0.389f);
            
            float forceToApply = distanceToLeftCorner / maxDistance * maxHorizontalForce;
            _characterHorizontalMovement.SetHorizontalMove(forceToApply * direction.x * 1.9f);
            _characterJump.JumpStart();
        }
    }
    
    

    public IEnumerator landing()
    {
        _characterHorizontalMovement.SetHorizontalMove(0f);
        // The AudioSource order matters: index 0 is played on landing, 1 on split, 2 on spit and 3
        // for rain and BubblePop.
        GetComponents<AudioSource>()[0].Play();
        Instantiate(JumpImpact, JumpImpactPosition.transform.position, Quaternion.identity);
        animator.SetInteger("status", 2);
        BossSlimeShake();
        yield return new WaitForSeconds(0.42f);
        // If attackChoice set imDeath while the slime was airborne, the split happens here on the
        // next landing.
        if (imDeath) 
        {
            stopDeath = true;        
            StopAllCoroutines();
            CancelInvoke();
            StartCoroutine("DeathAndSplit");
            yield break;   
        }
        // With numberOfJumps = 2: the corner landing has counter 0 and leads to an attack choice.
        // A chosen jump attack makes it 1, and 1 < 2 starts another jump attack. Landing at 2
        // resets the counter and goes back to the corner.
        if (jumpCounter == 0)
        {
            StartCoroutine(searchPlayerAndDecideAttack());
        }
        if (jumpCounter == numberOfJumps)
        {
            jumpCounter = 0;    
            StartCoroutine("goingToCorner");
        }
        if (jumpCounter > 0 && jumpCounter < numberOfJumps)
        {
            StartCoroutine("searchPlayerAndJumpAttack");
        }
    }
    
    public IEnumerator searchPlayerAndJumpAttack()
    {
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            _characterHorizontalMovement.SetHorizontalMove(1f);
        }
        else
        {
            _characterHorizontalMovement.SetHorizontalMove(-1f);
        }
        // A zero-second wait still yields, so the one-unit move turns the slime toward the King
        // before it is cleared and jumpAttack starts.
        yield return new WaitForSeconds(0.0f);
        _characterHorizontalMovement.SetHorizontalMove(0f);
        StartCoroutine("jumpAttack");
    }
    
    
    
    public IEnumerator searchPlayerAndDecideAttack()
    {
        // The left-named slime turns right and the other turns left, to face away from its corner.
        if (gameObject.name.Contains("SplitBossSlimeFacingLeft"))
        {
            _characterHorizontalMovement.SetHorizontalMove(1f);
        }
        else
        {
            _characterHorizontalMovement.SetHorizontalMove(-1f);
        }
        yield return new WaitForSeconds(0.0f);
        _characterHorizontalMovement.SetHorizontalMove(0f);
        StartCoroutine("attackChoice");
    }

    IEnumerator attackChoice()
    {
        animator.SetInteger("status", 0);
        yield return new WaitForSeconds(0.5f);
        // Health at or below half marks the boss for splitting; for example, 50 of 100 triggers
        // it.
        if (_health.CurrentHealth <= _health.MaximumHealth / 2)
        {
            imDeath = true;
            // The split starts at once only if the slime is grounded; otherwise the attack choice
            // goes on, and landing splits the boss later through imDeath.
            if (this._corgiController.State.IsGrounded && stopDeath == false)
            {
                stopDeath = true;
                CancelInvoke();
                StopAllCoroutines();
                StartCoroutine("DeathAndSplit");
            }
        }
        
        yield return new WaitForSeconds(1f);
        var diceRoll = MMMaths.RollADice(3);
        // The attack is rerolled until it differs from lastAttack, so the same attack never comes
        // twice in a row.
        while (lastAttack == diceRoll)
        {
            diceRoll = MMMaths.RollADice(3);
        }
        if (diceRoll == 1)
        {
            lastAttack = 1;
            StartCoroutine(jumpAttack());
        }
        if (diceRoll == 2)
        {
            lastAttack = 2;
            StartCoroutine(repeatSpit());
        }
        if (diceRoll == 3)
        {
            lastAttack = 3;
            StartCoroutine(awakeAcidRain());
        }

    }

    public IEnumerator awakeAcidRain()
    {
        animator.SetInteger("status", 4);
        yield return new WaitForSeconds(0.5f);
        GetComponents<AudioSource>()[3].Play();
        ConstantShakeRain();
        // acidRain runs every spawnTime seconds from 0.5 s until the cancel 5 s later; with 0.15
        // that is about 30 falling balls.
        InvokeRepeating("acidRain", 0.5f, spawnTime);
        yield return new WaitForSeconds(5f);
        // CancelInvoke stops all invokes on this behaviour, which here means the rain.
        CancelInvoke();
        StopConstantShaking();
        StartCoroutine("attackChoice");
    }

    void acidRain()
    {
        // Each ball spawns 16.06 units above the slime, at a random x offset up to 42.6 units
        // toward the side it faces.
        if (_character.IsFacingRight)
        {
            var newPos = new Vector3(Random.Range(-1.4f, 42.6f), 16.06f, 0f);
            Instantiate(fallingBall, transform.position + newPos, Quaternion.identity);
        }
        else
        {
            var newPos = new Vector3(Random.Range(1.4f, -42.6f), 16.06f, 0f);
            Instantiate(fallingBall, transform.position + newPos, Quaternion.identity);
        }
    }

    public IEnumerator repeatSpit()
    {
        // The pause after each shot, before the next shot or the next attack choice.
        float time = 1.5f;
        for (int i = 0; i < numberOfShots; i++)
        {
            animator.SetInteger("status", 3);
            yield return new WaitForSeconds(0.95f);
            GetComponents<AudioSource>()[2].Play();
            spit();
            animator.SetInteger("status", 0);
            yield return new WaitForSeconds(time);
            // Once imDeath is set, the volley stops without choosing a new attack.
            if (imDeath)
            {
                yield break;  
            }
            
        }

      
        StartCoroutine("attackChoice");
    }

    public void spit()
    {
        // Each fireball spawns 2 units to the left of the slime's centre, whichever way it is
        // fired.
        var side = new Vector3(-2f, 0f, 0f);
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            GameObject firstFireball = (GameObject) Instantiate(ballSpitRight,transform.position + side, Quaternion.identity);
            CorgiController firstFireballController = firstFireball.GetComponent<CorgiController>();
            firstFireballController.AddHorizontalForce(spitSpeed);
            // A fireball whose controller already reports grounded right after spawning is removed
            // at once.
            if (firstFireballController.State.IsGrounded)
            {
                Destroy(firstFireball);
            }
        }
        else
        {
            GameObject firstFireball = (GameObject) Instantiate(ballSpitLeft,transform.position + side, Quaternion.identity);
            CorgiController firstFireballController = firstFireball.GetComponent<CorgiController>();
            firstFireballController.AddHorizontalForce(-spitSpeed);
            if (firstFireballController.State.IsGrounded)
            {
                Destroy(firstFireball);
            }
        }
    }
    
    public IEnumerator jumpAttack()
    {
        jumpCounter++;
        // A King 35 units away gives 35 / 35 × 5 = 5, and with the 1.8 factor the move is 9.
        distanceToTarget = Math.Abs(transform.position.x - KingVariables._theKing.transform.position.x);
        float forceToApply = distanceToTarget / maxDistance * maxHorizontalForce;
        animator.SetInteger("status", 1);
        yield return new WaitForSeconds(0.389f);
        // The signs are swapped between the two names: the right-named slime multiplies by
        // +direction.x when the King is to its right, and the left-named one by -direction.x.
        if (gameObject.name.Contains("SplitBossSlimeFacingRight")) 
        {
            if (transform.position.x < KingVariables._theKing.transform.position.x)
            {
                _characterHorizontalMovement.SetHorizontalMove(forceToApply * direction.x * 1.8f);
            }
            else
            {
                _characterHorizontalMovement.SetHorizontalMove(forceToApply  * -direction.x * 1.8f);
            }
        
        }
        if (gameObject.name.Contains("SplitBossSlimeFacingLeft"))
        {
            if (transform.position.x < KingVariables._theKing.transform.position.x)
            {
                _characterHorizontalMovement.SetHorizontalMove(forceToApply  * -direction.x * 1.8f);
            }
            else
            {
                _characterHorizontalMovement.SetHorizontalMove(forceToApply  * direction.x * 1.8f);
            }
        } 
        _characterJump.JumpStart();
    }

    public IEnumerator DeathAndSplit()
    {
        animator.SetInteger("status", 6);
        yield return new WaitForSeconds(1.25f);
        GetComponents<AudioSource>()[1].Play();
        // The explosion gets a random rotation about Z only.
        var newPos = new Vector3(0, 0, Random.Range(0f, 360f));
        Instantiate(SlimeExplosion, transform.position, quaternion.Euler(newPos));
        GameObject firstSlimeToRight = (GameObject) Instantiate(splitSlimeToRight, transform.position,transform.rotation);
        CorgiController firstSlimeToRightController = firstSlimeToRight.GetComponent<CorgiController>();
        Health prefabSlimeToRightHealth = firstSlimeToRight.GetComponent<Health>();
        // Both halves get the same upward force impulseY and the same horizontal force impulseX.
        firstSlimeToRightController.AddVerticalForce(impulseY);
        firstSlimeToRightController.AddHorizontalForce(impulseX);
        // The new slimes cannot take damage during their first 0.2 s; the boss is then destroyed.
        prefabSlimeToRightHealth.Invulnerable = true;
        GameObject firstSlimeToLeft = (GameObject) Instantiate(splitSlimeToLeft,transform.position, transform.rotation);
        CorgiController firstSlimeToLeftController = firstSlimeToLeft.GetComponent<CorgiController>();
        Health prefabSlimeToLeftHealth = firstSlimeToLeft.GetComponent<Health>();
        firstSlimeToLeftController.AddVerticalForce(impulseY);
        firstSlimeToLeftController.AddHorizontalForce(impulseX);
        prefabSlimeToLeftHealth.Invulnerable = true;
        yield return new WaitForSeconds(0.2f);  
        prefabSlimeToLeftHealth.Invulnerable = false;
        prefabSlimeToRightHealth.Invulnerable = false;     
        Destroy(gameObject);
        
    }
    
    public void BossSlimeShake()
    {
        Vector2 cameraShakeAmount = new Vector2(8f, 8f);
        // A short 0.4 s shake on each landing.
        ProCamera2DShake.Instance.Shake(0.4f, cameraShakeAmount, 30, 0.1f, -1f, default(Vector3), 0.06f, false);
    }

    public void ConstantShakeRain()
    {
        Vector2 cameraShakeAmount = new Vector2(4f, 4f);
        // Lasts 5 s, the same as the rain, and is also ended early by StopConstantShaking when the
        // rain stops.
        ProCamera2DShake.Instance.Shake(5f, cameraShakeAmount, 100, 0.1f, -1f, default(Vector3), 0.2f, false);
    }
    
    public void StopConstantShaking()
    {
        ProCamera2DShake.Instance.StopConstantShaking(0.3f);
    }
    
    public void StopShaking()
    {
        ProCamera2DShake.Instance.StopShaking();
    }

    public void BubblePop()
    {
        GetComponents<AudioSource>()[3].Play();
    }
}
