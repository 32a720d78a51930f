using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class OptimizeGameobject : MonoBehaviour
{
    public GameObject gameobject;

    private bool entered; //Si entro y outo muy rapid, outo despues de que me toque
    private void Start()
    {
        gameobject.SetActive(false);
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            entered = true;
            StopAllCoroutines(); //Por si esto tiene el Enumerator del Exit

            gameobject.SetActive(true);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            entered = false;
            StartCoroutine(WaitBecauseArrowTeleport());   
        }
    }
    IEnumerator WaitBecauseArrowTeleport()
    {   
        yield return new WaitForSeconds(5);
		
        if (!entered)
            gameobject.SetActive(false);
    }
}
