/*
 * Activates a tutorial flowchart object while an object named "The King" is inside this trigger,
 * and deactivates it when that object leaves.
 */
using UnityEngine;

public class TextTutorialFungus : MonoBehaviour
{
    [SerializeField]
    private GameObject _flowChart;
    [SerializeField]
    private GameObject _sayDialog;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            _flowChart.SetActive(true);
        }

      

    }
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            _flowChart.SetActive(false);
        }
    }
}
