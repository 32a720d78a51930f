/*
 * Inspector data only: a default pipeline asset, a 3D pipeline asset and a reset flag, with no
 * behaviour.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

[ExecuteAlways]
public class PipelinePerScene : MonoBehaviour
{
    public RenderPipelineAsset defaultPipeline;
    public RenderPipelineAsset pipeline3D;
    
    public bool resetDefaultPipeline = true;
}
