/*
 * Holds a list of object references assigned in the inspector; no code here reads it.
 */
using UnityEngine;

public class PersistentReferences : MonoBehaviour
{
    [SerializeField]
    private Object[] references;
}
