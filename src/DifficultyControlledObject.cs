/*
 * Keeps this object active only when the flag for the current difficulty is set. Otherwise it
 * deactivates the object, first moving it to vectorPosition if movePosition is on.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class DifficultyControlledObject : MonoBehaviour
{
    [SerializeField] bool easy;
    [SerializeField] bool normal;
    [SerializeField] bool hard;
    [SerializeField] bool movePosition;
    [SerializeField] Vector3 vectorPosition;
    void Start()
    {
        if (PersistentSingleton<GameManager>.Instance._difficulty == Difficulty.Easy && easy)
        {
            gameObject.SetActive(true);
            return;
        }
        if (PersistentSingleton<GameManager>.Instance._difficulty == Difficulty.Normal && normal)
        {
            gameObject.SetActive(true);
            return;
        }
        if (PersistentSingleton<GameManager>.Instance._difficulty == Difficulty.Hard && hard)
        {
            gameObject.SetActive(true);
            return;
        }
        // The move only happens on the disabling path. For example, on Hard with hard off and
        // movePosition on, the object is moved and then deactivated.
        if (movePosition)
        {
            transform.position = vectorPosition;
        }
        gameObject.SetActive(false);
    }
}
