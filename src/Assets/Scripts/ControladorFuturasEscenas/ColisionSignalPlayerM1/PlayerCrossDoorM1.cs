/*
 * Drives a door-crossing scene. Only an object named exactly "The King" entering the trigger fires
 * the serialized event. The public methods start delayed coroutines that set the integer "status"
 * parameter on the signal and bell animators and start the CargarEnemigos coroutine. Other methods
 * remove the trigger collider, or freeze and release the player character through KingVariables.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;
using UnityEngine.Events;

public class PlayerCrossDoorM1 : SpawnerEnemy
{
    [SerializeField] private UnityEvent OnColliderEnter;
    public Animator signalAnim;
    public Animator bellAnim;

    /// <summary>
    /// The parameter name is hashed once and shared by every SetInteger call in the class.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");
    
    private BoxCollider2D miCollider;
    // Start is called before the first frame update
    void Start()
    {
        miCollider = GetComponent<BoxCollider2D>();
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            OnColliderEnter.Invoke();
        }
    }

    public void PlayAnimHideDoor()
    {
        StartCoroutine(HideDoor());
    }
    
    private IEnumerator HideDoor()
    {
        yield return new WaitForSeconds(0.02f);
        signalAnim.SetInteger(Status, 0);
    }

    public void PlyAnimBell()
    {
        StartCoroutine(AnimBellPlay());
    }

    private IEnumerator AnimBellPlay()
    {
        yield return new WaitForSeconds(2f);
        bellAnim.SetInteger(Status, 1);    
    }

    public void PlayAnimEnemigos()
    {
        StartCoroutine(ElevarEnemigos());
    }
    
    /// <summary>
    /// Each delay counts from its own method call; if the bell, enemy and door methods start
    /// together, the bell rings at 2 s, enemies load and the bell resets at 7 s, and the door plays
    /// at 14.5 s.
    /// </summary>
    private IEnumerator ElevarEnemigos()
    {
        yield return new WaitForSeconds(7f);
        StartCoroutine(CargarEnemigos());
        bellAnim.SetInteger(Status, 0);
    }
    
    public void PlayAnimDoor()
    {
        StartCoroutine(AnimDoor());
    }

    private IEnumerator AnimDoor()
    {
        yield return new WaitForSeconds(14.5f);
        signalAnim.SetInteger(Status, 1);  
    }
    
    public void OpenedDoor()
    {
        signalAnim.SetInteger(Status, 3);
    }
    
    public void DesactiveTrigger()
    {
        print("Desactivo mi trigger");
        // Destroy takes effect after the current frame, so the next line can still read the
        // collider.
        Destroy(miCollider);
        print(miCollider.isActiveAndEnabled+", nombreObjecto: "+miCollider.name);
    }

    public void FreezePlayer()
    {
        // A running dash is stopped first so it cannot keep moving the character once its state
        // changes.
        if (KingVariables._Character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
        {
            KingVariables._Character.GetComponent<CharacterDash>().StopDash();
        }

        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
        KingVariables._Character._controller.SetForce(Vector2.zero);
        
    }

    public void UnFreezePlayer()
    {
        // Reverses FreezePlayer's state change; the zeroed force is not restored.
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }
}
