/*
 * On player contact, this stops any dash, zeroes the controller force and puts the king into
 * controlled movement. It then runs a timed glass-breaking sequence: it spawns the glass, hides
 * afterBreak and plays a short burst of slow motion. After a long wait it hands control back and
 * switches on the music object.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class FreezePlayerFinalTower : MonoBehaviour
{
    public GameObject brokingGlass;
    public Transform glassPos;
    public GameObject afterBreak;
    public GameObject MusicOn;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;
        if (KingVariables._Character.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
        {
            KingVariables._Character.GetComponent<CharacterDash>().StopDash();
        }
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
        KingVariables._Character._controller.SetForce(Vector2.zero);
        // With this check, the sequence also runs when only one of the two fields is set.
        if (brokingGlass != null || glassPos != null) { StartCoroutine(UnFreeze()); }
    }

    IEnumerator UnFreeze()
    {
        yield return new WaitForSeconds(0.44f);
        Instantiate(brokingGlass, glassPos.transform.position, Quaternion.identity);
        yield return new WaitForSeconds(0.08f);
        afterBreak.SetActive(false);
        // WaitForSeconds uses scaled time, so the following 0.3 seconds lasts about 0.3 / 0.08 =
        // 3.75 real seconds.
        Time.timeScale = 0.08f;
        yield return new WaitForSeconds(0.3f);
        Time.timeScale = 1f;
        // Control stays locked for these 9.3 seconds after normal speed returns.
        yield return new WaitForSeconds(9.3f);
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        MusicOn.SetActive(true);
    }
}
