/*
 * Keeps a UI element selected: each frame the current selection is remembered, and when it becomes
 * null the last remembered object is selected again.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class MouseController : MonoBehaviour
{
    private GameObject lastselect;
    // Use this for initialization
    void Start()
    {
        // Starts as a new empty object, so there is something to reselect before anything has been
        // selected.
        lastselect = new GameObject();
    }

    // Update is called once per frame
    void Update()
    {
        if(EventSystem.current == null)
          return;
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(lastselect);
        }
        else
        {
            lastselect = EventSystem.current.currentSelectedGameObject;
        }
    }
}
