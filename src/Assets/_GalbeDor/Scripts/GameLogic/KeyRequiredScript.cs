/*
 * Extends Corgi's ButtonActivated so the zone works only if the character that entered carries at
 * least RequiredKeys items with KeyID. With enough keys, CallElevator freezes the king, disables
 * this collider, sets the elevator animator Active and unfreezes after ten seconds. With no key at
 * all, an error prompt shows and the flowchart object opens with the king frozen. With too few
 * keys, only the error prompt shows. ActivateZone runs after a successful check, or at once when
 * no key is required.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class KeyRequiredScript : ButtonActivated
{
    [Header("Key")]
    [SerializeField]
    private bool RequiresKey = true;
    [SerializeField]
    private int RequiredKeys;
    [SerializeField]
    private string KeyID;
    [SerializeField] Animator _animElevator;

    protected List<int> _keyList;
    protected Collider2D _collidingObject;
    [SerializeField] private MovingPlatform _movingPlatformCS;
    [SerializeField] private GameObject flowchart;
    [SerializeField] private UnityEngine.Events.UnityEvent KeyAction;

    private void Start()
    {
        _keyList = new List<int>();
    }
    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        // The last collider to enter is kept so that TriggerButtonAction, called later, can read
        // that character's inventory.
        _collidingObject = collider;
        base.OnTriggerEnter2D(collider);
    }
    public override void TriggerButtonAction()
    {
        if (RequiresKey)
        {
            CharacterInventory characterInventory = _collidingObject.gameObject.MMGetComponentNoAlloc<CharacterInventory>();

            if (characterInventory == null)
            {
                PromptError();
                return;
            }

            _keyList.Clear();
            _keyList = characterInventory.MainInventory.InventoryContains(KeyID);

            // Zero matches brings up the chat as well as the error; some keys that are still too
            // few give only the error below.
            if (_keyList.Count == 0)
            {
                PromptError();
                ActiveChat();
                return;
            }

            if (characterInventory.MainInventory.GetQuantity(KeyID) >= RequiredKeys)
            {
                // The coroutine is started by its name string, so renaming CallElevator means
                // changing this string too.
                StartCoroutine("CallElevator");
                Debug.Log("Tengo todas las llaves");
            }
            else
            {
                PromptError();
                return;
            }
        }
        ActivateZone();
    }

    private void ActiveChat()
    {
        if (flowchart == null) return;

        flowchart.SetActive(true);
        Freeze();
    }

    private void Freeze()
    {
        // A dash is stopped first, and then the state and force are cleared so the king stops
        // where he stands.
        if (KingVariables._Character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
        {
            KingVariables._Character.GetComponent<CharacterDash>().StopDash();
        }
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
        KingVariables._Character._controller.SetForce(Vector2.zero);
    }

    private void UnFreeze()
    {
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        flowchart.SetActive(false);
    }



    private IEnumerator CallElevator()
    {
        Freeze();
        GetComponent<BoxCollider2D>().enabled = false;
        if (_animElevator != null)
        {
            _animElevator.SetBool("Active", true);
        }
        yield return new WaitForSeconds(10);
        UnFreeze();
    }
}
