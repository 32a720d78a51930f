/*
 * Component with an empty Start, so it adds no behaviour at runtime.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class LoadingSceneController : MonoBehaviour
{
    void Start()
    {
       
    }
}
