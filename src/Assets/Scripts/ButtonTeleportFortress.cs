/*
 * A teleport button inside the fortress. When the king enters, it shows its prompt before the base
 * trigger handling. Activating it freezes the king and enables a flowchart object. Each public
 * GoTo method loads one UnderseaFortress scene through the level entry point, always with entry
 * index 6.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class ButtonTeleportFortress : ButtonActivated
{
    [SerializeField] private GameObject[] doorTo;

    [SerializeField] private GameObject flowchart;

    [SerializeField] private GoToLevelEntryPoint _goToLevelEntryPointSC;

    private void Update()
    {
    }

    protected override void OnTriggerEnter2D(Collider2D collidingObject)
    {
        // The player is matched by object name rather than by tag, so the prompt needs the object
        // to be named exactly The King.
        if(collidingObject.name == "The King")
        {
            ShowPrompt();
            print(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        base.OnTriggerEnter2D(collidingObject);
    }

    public override void TriggerButtonAction()
    {
        FreezePlayer();
        flowchart.SetActive(true);
    }

    public void GoToD1()
    {
        _goToLevelEntryPointSC.GoToNextLevelFromMap("UnderseaFortressD1", 6);
    }

    public void GoToC1()
    {
        _goToLevelEntryPointSC.GoToNextLevelFromMap("UnderseaFortressC1", 6);
    }

    public void GoToB2()
    {
        _goToLevelEntryPointSC.GoToNextLevelFromMap("UnderseaFortressB2", 6);
    }

    public void GoToB1()
    {
        _goToLevelEntryPointSC.GoToNextLevelFromMap("UnderseaFortressB1(PuzzleRoom)", 6);
    }

    public void GoToB4B()
    {
        _goToLevelEntryPointSC.GoToNextLevelFromMap("UnderseaFortressB4-B", 6);
    }

    public void GoToA1()
    {
        _goToLevelEntryPointSC.GoToNextLevelFromMap("UnderseaFortressA1", 6);
    }

    private void FreezePlayer()
    {
        // A dash in progress is stopped first so that it can't keep moving the king after control
        // is taken away.
        if((KingVariables._Character.GetComponent<Animator>()).GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
        {
            KingVariables._Character.GetComponent<CharacterDash>().StopDash();
        }

        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
        // Zeroing the force removes any momentum left over when the king switches to controlled
        // movement.
        KingVariables._Character._controller.SetForce(Vector2.zero);
    }

    private void UnFreezePlayer()
    {
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
    }
}
