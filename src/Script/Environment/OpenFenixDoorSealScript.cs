/*
 * Opens three door seals one per CheckSellos call, each saved under its animator name plus the
 * scene name. The third seal also saves AllSellosDone and enables the door key action's collider.
 * Start re-enables that collider when the third seal's key exists. checkNPC replaces the door
 * monologue with the NPC once all seals are done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OpenFenixDoorSealScript : MonoBehaviour
{
    [SerializeField] private Animator sello1;
    [SerializeField] private Animator sello2;
    [SerializeField] private Animator sello3;

    [SerializeField] private GameObject fenixDoorKeyAction;
    [SerializeField] private GameObject NPC;
    [SerializeField] private GameObject fungusMonologueDoor;

    private void Start()
    {
        // Only the collider is restored from saves here; the seal animators' status values are not
        // set.
        if (ESAsync.KeyExists(sello3.name + SceneManager.GetActiveScene().name))
            fenixDoorKeyAction.GetComponent<BoxCollider2D>().enabled = true;
    }
    
    public void CheckSellos()
    {
        // Opens the first seal still at status 0; once all three are 1, a call does nothing.
        if (sello1.GetInteger("status") == 0)
        {
            sello1.SetInteger("status", 1);
            ESAsync.Save(sello1.name + SceneManager.GetActiveScene().name, true);
        }
        else if (sello2.GetInteger("status") == 0)
        {
            sello2.SetInteger("status", 1);
            ESAsync.Save(sello2.name + SceneManager.GetActiveScene().name, true);
        }
        else if (sello3.GetInteger("status") == 0)
        {
            sello3.SetInteger("status", 1);
            ESAsync.Save(sello3.name + SceneManager.GetActiveScene().name, true);
            // This key has no scene suffix, unlike the per-seal keys.
            ESAsync.Save("AllSellosDone", true);
            fenixDoorKeyAction.GetComponent<BoxCollider2D>().enabled = true;
        }
    }

    public void checkNPC()
    {
        if (ESAsync.KeyExists("AllSellosDone"))
        {
            NPC.SetActive(true);
            fungusMonologueDoor.SetActive(false);
        }
    }
}
