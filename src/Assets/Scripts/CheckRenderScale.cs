/*
 * Applies the render scale once, on the first pipeline switch after Awake, and then unsubscribes.
 * The value is the saved setting, or forceValue when isForced is set, divided by 10; the default
 * of 9 gives 0.9.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CheckRenderScale : MonoBehaviour
{
    public bool isForced;
    [SerializeField] public float forceValue = 10;
    private float _renderScale;

    private void Awake()
    {
        PipelinesManager.PipelineSwitched += PipelineSwitched;
    }

    private void PipelineSwitched(RenderPipelineAsset pipeline)
    {
        PipelinesManager.PipelineSwitched -= PipelineSwitched;

        if(!isForced)
        {
            PipelinesManager.ChangeRenderScale(ESAsync.LoadGlobal("renderScale", 9f) / 10f);
        }
        else
        {
            PipelinesManager.ChangeRenderScale(forceValue / 10);
        }
    }
}
