/*
 * Shows an attention marker when some saved key has no matching dialogue record. It can also
 * freeze the player and run the "TK4" Fungus block when the player is near. ES3SaveVariable and
 * ES3DeleteKey let other callers set a true flag or remove a key by name.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Fungus;

public class CronistaControllerScript : MonoBehaviour
{
    [SerializeField] private Flowchart _flowchart;
    [SerializeField] private DoorObrController _keyRequiredScript;
    [SerializeField] private GameObject _atention;
    private int addKeys = 0;
    private void Awake()
    {
        // Checks the indices 2 through 10. If any "TK{i}Key" exists without its "TK{i}Dialogue",
        // the marker is turned on. Nothing here turns it off again.
        for (int i = 2; i < 11; i++)
        {
            if (ESAsync.KeyExists("TK" + i + "Key") && !ESAsync.KeyExists("TK" + i + "Dialogue"))
            {
                _atention.SetActive(true);
            }
        }
    }

    public void ES3SaveVariable(string variableName)
    {
        ESAsync.Save(variableName, true);
    }

    public void ES3DeleteKey(string variableName)
    {
        ESAsync.DeleteKey(variableName);
    }

    public void CheckIfCinematic()
    {
        // Does nothing unless the king is closer than 15 units to this object.
        if (!(Vector3.Distance(KingVariables._theKing.transform.position, transform.position) < 15)) return;

        FreezeKingScript.FreezeKingStatic();
        StartCoroutine(CheckIfCinematicCoroutine());
        GetComponentInChildren<Flowchart>().ExecuteBlock("TK4");
    }

    IEnumerator CheckIfCinematicCoroutine()
    {
        // The bound 3 / Time.deltaTime is recomputed on every pass, so the loop lasts about three
        // seconds at a steady frame rate. At 60 frames per second that is about 180 frames.
        for (int i = 0; i < 3 / Time.deltaTime; i++)
        {
            // These steps repeat every frame so that input cannot restart movement or a dash while
            // the block runs.
            KingVariables._Character._controller.SetHorizontalForce(0);

            if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
                KingVariables._characterDash.StopDash();

            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions
                .ControlledMovement);
            yield return null;
        }
    }
}
