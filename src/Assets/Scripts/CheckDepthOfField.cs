/*
 * A component holding a serialized Volume reference; it defines no runtime behaviour.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class CheckDepthOfField : MonoBehaviour
{
    [SerializeField] private Volume volume;
    private DepthOfField _depthOfField;
}
