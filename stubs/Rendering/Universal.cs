// Stand-in for Unity's URP (UnityEngine.Rendering.Universal): the pipeline asset, the camera's extra data, 2D lights and the
// volume overrides that are called, holding what is set on them.

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }
    public enum AntialiasingQuality { Low, Medium, High }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] float m_RenderScale = 1f;

        public float renderScale { get => m_RenderScale; set => m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] bool m_RenderPostProcessing;
        [SerializeField] AntialiasingMode m_Antialiasing;
        [SerializeField] AntialiasingQuality m_AntialiasingQuality = AntialiasingQuality.High;

        public bool renderPostProcessing { get => m_RenderPostProcessing; set => m_RenderPostProcessing = value; }
        public AntialiasingMode antialiasing { get => m_Antialiasing; set => m_Antialiasing = value; }
        public AntialiasingQuality antialiasingQuality { get => m_AntialiasingQuality; set => m_AntialiasingQuality = value; }
    }

    public class Light2D : MonoBehaviour
    {
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_PointLightOuterRadius = 1f;

        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float pointLightOuterRadius { get => m_PointLightOuterRadius; set => m_PointLightOuterRadius = value; }
    }

    public class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter gain = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }

    public class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    /// <summary>
    /// Empty in this stub, unlike URP's DepthOfField, which carries its mode, focus distance and
    /// blur parameters; code that reads or sets those has nothing here.
    /// </summary>
    public class DepthOfField : VolumeComponent
    {
    }
}
