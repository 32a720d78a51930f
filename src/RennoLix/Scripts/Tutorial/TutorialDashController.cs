/*
 * Freezes the King when he enters this trigger and walks him through the tutorial texts one at a
 * time. The collider is switched on 7.01 seconds after Start. Each press of input action 26 fades
 * out the current text and moves progression on by one. When progression reaches 1, StopSpeak
 * closes the text panel and releases the King one second later.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using Rewired;
using UnityEngine;

public class TutorialDashController : MonoBehaviour
{
    private Character _character;
    private bool entered;
    public bool freezeCharacter;
    public Animator TextsAnim;
    public int progression;
    private bool canInteract;
    private int playerID = 0;
    private Player player;
    private bool canProgress = true;
    public GameObject[] textList;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(activeCollider());
        player = ReInput.players.GetPlayer(playerID);
    }

    // Update is called once per frame
    void Update()
    {
        // Writes the current time into the skill controller's _idleTime every frame while this
        // component is active.
        KingVariables._skillController._idleTime = Time.time;

        // canInteract turns true 2 seconds after entry. canProgress stays false while a text is
        // fading out, and progression < 1 allows only the first text to be advanced.
        if (player.GetButtonDown(26) && canInteract == true && canProgress == true && progression < 1)
        {
            canProgress = false;
            StartCoroutine(TextProgression());
        }

        // Trace: a press starts TextProgression, which sets progression to 1 and canProgress to
        // true one second later. The next Update then starts StopSpeak once, and clearing
        // canProgress keeps it from starting again.
        if (canProgress == true && progression == 1)
        {
            StartCoroutine(StopSpeak());
            canProgress = false;
        }

    }

    public IEnumerator activeCollider()
    {
        yield return new WaitForSeconds(7.01f);

        // Until this runs, the BoxCollider2D is not enabled by this script, so earlier contact
        // does not start the tutorial.
        GetComponent<BoxCollider2D>().enabled = true;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // The King is matched by GameObject name. entered makes this fire only once, and
        // freezeCharacter must be set.
        if (other.gameObject.name == "The King" && entered == false && freezeCharacter == true)
        {
            entered = true;
            _character = other.gameObject.GetComponent<Character>();

            if (_character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            {
                _character.GetComponent<CharacterDash>().StopDash();
            }

            _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            _character._controller.SetForce(Vector2.zero);

            StartCoroutine(startTutorialAnim());
        }
    }

    IEnumerator startTutorialAnim()
    {
        TextsAnim.SetInteger("status", 1);

        yield return new WaitForSeconds(1);
        // Shows the text at the current progression index, which is index 0 on a first run.
        textList[progression].SetActive(true);

        yield return new WaitForSeconds(1);
        canInteract = true;
    }

    /// <summary>
    /// Needs _character, which is only assigned when the King enters the trigger.
    /// </summary>
    public void UnFreezeChar()
    {
        _character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }

    IEnumerator TextProgression()
    {
        textList[progression].GetComponent<Animator>().SetInteger("status", 1);

        yield return new WaitForSeconds(1);

        // progression is increased only after the current text has been hidden, so during the wait
        // it still points at that text.
        textList[progression].SetActive(false);
        canProgress = true;
        progression++;
    }

    IEnumerator StopSpeak()
    {
        textList[0].GetComponent<Animator>().SetInteger("status", 1);
        textList[0].SetActive(false);

        TextsAnim.SetInteger("status", 2);

        yield return new WaitForSeconds(1);
        UnFreezeChar();
    }

}
