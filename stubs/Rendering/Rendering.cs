// Stand-in for Unity's UnityEngine.Rendering (render pipeline settings and volumes): the assets, volumes and their overrides
// hold what is set on them so that it can be read back; the camera rendering events are raised once a frame per camera.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class QualitySettings
    {
        static readonly bool renderPipelineHooked = HookRenderPipeline();

        public static RenderPipelineAsset renderPipeline { get; set; }

        static bool HookRenderPipeline()
        {
            EngineLoop.ResetHooks.Add(() => renderPipeline = null);
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        static GraphicsSettings()
        {
            EngineLoop.ResetHooks.Add(() => renderPipelineAsset = null);
        }

        public static RenderPipelineAsset renderPipelineAsset { get; set; }
    }

    /// <summary>
    /// This context is empty and cannot record or submit any drawing, unlike Unity's, so handlers
    /// of the camera events can only read the camera.
    /// </summary>
    public struct ScriptableRenderContext
    {
    }

    // After each frame's LateUpdate every enabled camera "renders": its begin and end events are raised in turn.
    public static class RenderPipelineManager
    {
        static RenderPipelineManager()
        {
            EngineLoop.AfterLateUpdate.Add(RenderCameras);
            EngineLoop.ResetHooks.Add(() => { beginCameraRendering = null; endCameraRendering = null; });
        }

        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        /// <summary>
        /// Runs after every frame's LateUpdate, whether or not a render pipeline asset is set, and
        /// raises each camera's end event right after its begin event with no drawing between them.
        /// In Unity these events come only from a scriptable render pipeline, while it renders each
        /// camera.
        /// </summary>
        static void RenderCameras()
        {
            if (beginCameraRendering == null && endCameraRendering == null) return;
            var context = new ScriptableRenderContext();
            foreach (var cam in Camera.allCameras)
            {
                beginCameraRendering?.Invoke(context, cam);
                endCameraRendering?.Invoke(context, cam);
            }
        }
    }

    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;
        public bool overrideState;

        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }

        public virtual T value { get => m_Value; set => m_Value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    [Serializable]
    public class Vector4Parameter : VolumeParameter<Vector4>
    {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)components.Find(c => c is T);
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;

        [NonSerialized] VolumeProfile m_Profile;

        // Reading the profile gives this volume its own copy of the shared one (and of its overrides) once, as Unity does.
        public VolumeProfile profile
        {
            get
            {
                if (m_Profile != null) return m_Profile;
                m_Profile = ScriptableObject.CreateInstance<VolumeProfile>();
                if (sharedProfile != null)
                {
                    m_Profile.name = sharedProfile.name;
                    foreach (var c in sharedProfile.components)
                        if (c != null) m_Profile.components.Add(Instantiate(c));
                }
                return m_Profile;
            }
            set => m_Profile = value;
        }
    }
}
