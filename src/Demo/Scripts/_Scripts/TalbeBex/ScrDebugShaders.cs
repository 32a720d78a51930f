/*
 * Holds an inspector array of objects and an empty Start method.
 */
using UnityEngine;

public class ScrDebugShaders : MonoBehaviour
{
    [SerializeField] private GameObject[] obj;
    Material mat;
    Shader shad;

    void Start()
    {
    }
}
