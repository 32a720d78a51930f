/*
 * Deactivates its own object on start when the saved global motion blur flag is false; the flag
 * defaults to true.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class CheckMotionBlur : MonoBehaviour
{
    void Start()
    {
        gameObject.SetActive(ESAsync.LoadGlobal<bool>("HaveMotionBlur",true));
    }
}
