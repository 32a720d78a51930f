/*
 * A component whose Start and Update callbacks have empty bodies, so attaching it changes nothing
 * at runtime.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class BlockGeneratorController : MonoBehaviour
{
    private void Start()
    {
        
    }

    private void Update()
    {
        
        
    }
}
