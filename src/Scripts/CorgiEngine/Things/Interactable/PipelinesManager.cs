/*
 * Chooses the render pipeline for the active scene. SwitchPipeline takes the first sceneConfigs
 * entry whose name matches the scene, or defaultPipeline if none matches, and installs it in both
 * graphics and quality settings. The static currentPipeline and the PipelineSwitched event share
 * that choice with other code. ResetPipeline returns to the default in the same way.
 */
using System;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

[ExecuteAlways]
public class PipelinesManager : MonoBehaviour
{
    public static RenderPipelineAsset currentPipeline;

    [SerializeField] private RenderPipelineAsset defaultPipeline;
    [SerializeField] private SceneConfig[] sceneConfigs;

    public static event PipelineSwitchedDelegate PipelineSwitched;

    /// <summary>
    /// The cast requires currentPipeline to be a Universal pipeline asset that has already been set
    /// by one of the switch methods.
    /// </summary>
    public static void ChangeRenderScale(float renderScale)
    {
        ((UniversalRenderPipelineAsset) currentPipeline).renderScale = renderScale;
    }
    
    public void SwitchPipeline()
    {
        var newPipeline = sceneConfigs
            .Where(sc => string.Equals(sc.sceneName, SceneManager.GetActiveScene().name)).Select(sc => sc.pipeline)
            .DefaultIfEmpty(defaultPipeline).FirstOrDefault();
        
        GraphicsSettings.renderPipelineAsset = newPipeline;
        QualitySettings.renderPipeline = newPipeline;
        currentPipeline = newPipeline;
        PipelineSwitched?.Invoke(newPipeline);
    }

    public void ResetPipeline()
    {
        GraphicsSettings.renderPipelineAsset = defaultPipeline;
        QualitySettings.renderPipeline = defaultPipeline; 
        currentPipeline = defaultPipeline;
        PipelineSwitched?.Invoke(defaultPipeline);
    }

    [Serializable]
    private struct SceneConfig
    {
        [SerializeField] [ReadOnly] public string sceneName;
        public RenderPipelineAsset pipeline;
    }

    public delegate void PipelineSwitchedDelegate(RenderPipelineAsset pipeline);
}
