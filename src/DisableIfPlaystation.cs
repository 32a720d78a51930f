/*
 * OnEnable has an empty body, so enabling this component runs no code.
 */
using UnityEngine;

public class DisableIfPlaystation : MonoBehaviour
{
    void OnEnable()
    {
    }
}
