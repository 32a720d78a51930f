/*
 * Only stores two public mask visibility flags and has no methods.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class OracleMaskController : MonoBehaviour
{

    public bool visibleInsideMask;
    public bool visibleOutsideMask;
    
}
