/*
 * Hooks the render pipeline camera callbacks for as long as the component is enabled, in edit mode
 * too because of ExecuteAlways. Each of the three material slots is touched only when the material
 * and both of its shaders are assigned. The swap applies only to cameras whose name begins with
 * "Scene", so other cameras render with the normal shaders. The begin and end callbacks must pair
 * up to leave each material on its own shader.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// While a scene view camera renders, the assigned materials use their replacement shaders;
/// the original shaders are restored after rendering and when the component is disabled.
/// </summary>
[ExecuteAlways]
public class EditorCameraNoDOF : MonoBehaviour
{    
    [SerializeField]
    private Material opaqueMaterial;
    [SerializeField]
    private Shader opaqueShader;
    [SerializeField]
    private Shader opaqueShaderReplacement;
    [SerializeField]
    private Material opaqueWindMaterial;
    [SerializeField]
    private Shader opaqueWindShader;
    [SerializeField]
    private Shader opaqueWindShaderReplacement;
    [SerializeField]
    private Material alphaMaterial;
    [SerializeField]
    private Shader alphaShader;
    [SerializeField]
    private Shader alphaShaderReplacement;

    void OnEnable()
    {
        // Removed again in OnDisable; otherwise the handlers would keep firing after the component
        // is disabled.
        RenderPipelineManager.beginCameraRendering += RenderPipelineManagerOnBeginCameraRendering;
        RenderPipelineManager.endCameraRendering += RenderPipelineManagerOnEndCameraRendering;
    }

    void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= RenderPipelineManagerOnBeginCameraRendering;
        RenderPipelineManager.endCameraRendering -= RenderPipelineManagerOnEndCameraRendering;
        
        // Restores here too, so a material is not left on its replacement if disabling comes after
        // a begin callback without the matching end.
        if (opaqueMaterial && opaqueShader && opaqueShaderReplacement)
        {
            opaqueMaterial.shader = opaqueShader;
        }

        if (opaqueWindMaterial && opaqueWindShader && opaqueWindShaderReplacement)
        {
            opaqueWindMaterial.shader = opaqueWindShader;
        }

        if (alphaMaterial && alphaShader && alphaShaderReplacement)
        {
            alphaMaterial.shader = alphaShader;
        }
    }

    private void RenderPipelineManagerOnBeginCameraRendering(ScriptableRenderContext context, Camera cam)
    {
        // Matches by name prefix only, so any camera whose name starts with "Scene" is affected.
        if (!cam.name.StartsWith("Scene"))
            return;
        
        // Unity objects convert to false when unassigned or destroyed, so a partly filled slot is
        // skipped.
        if (opaqueMaterial && opaqueShader && opaqueShaderReplacement)
        {
            opaqueMaterial.shader = opaqueShaderReplacement;
        }

        if (opaqueWindMaterial && opaqueWindShader && opaqueWindShaderReplacement)
        {
            opaqueWindMaterial.shader = opaqueWindShaderReplacement;
        }

        if (alphaMaterial && alphaShader && alphaShaderReplacement)
        {
            alphaMaterial.shader = alphaShaderReplacement;
        }
    }

    private void RenderPipelineManagerOnEndCameraRendering(ScriptableRenderContext context, Camera cam)
    {
        if (!cam.name.StartsWith("Scene"))
            return;
        
        // Uses the same conditions as the begin handler, so only materials that were swapped get
        // restored.
        if (opaqueMaterial && opaqueShader && opaqueShaderReplacement)
        {
            opaqueMaterial.shader = opaqueShader;
        }

        if (opaqueWindMaterial && opaqueWindShader && opaqueWindShaderReplacement)
        {
            opaqueWindMaterial.shader = opaqueWindShader;
        }

        if (alphaMaterial && alphaShader && alphaShaderReplacement)
        {
            alphaMaterial.shader = alphaShader;
        }
    }



}
