/*
 * Logs a message and invokes the event set in the inspector whenever any 2D collider enters this
 * trigger. The colliding object is not checked.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class ColliderControllerTimeLine : MonoBehaviour
{
    #region Field

    [SerializeField] UnityEvent _onSeven;

    #endregion

    private void OnTriggerEnter2D(Collider2D other)
    {
        print("Estoy dentro");
        _onSeven.Invoke();
    }
}
