/*
 * Copies three arrow mask positions and statuses, plus a mask size, into this object's renderer
 * every frame through material property blocks. The shared values live in public static fields
 * that any code can set, while per-instance override flags swap in serialized values for an arrow.
 * Start caches the renderer and one property block per shared material, disabling the component if
 * there is no renderer; LateUpdate then writes the values, per material index for sprite shape
 * renderers and once for the whole renderer otherwise.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.U2D;

public class scrMaterialArrowTrueVision : MonoBehaviour
{
    public static NewCrystalArrowController arrow1;
    public static NewCrystalArrowController arrow2;
    public static NewCrystalArrowController arrow3;


    private static readonly int ShaderMaskPos1 = Shader.PropertyToID("_maskPos");
    private static readonly int ShaderStatus1 = Shader.PropertyToID("_status");

    private static readonly int ShaderMaskPos2 = Shader.PropertyToID("_maskPos2");
    private static readonly int ShaderStatus2 = Shader.PropertyToID("_status2");

    private static readonly int ShaderMaskPos3 = Shader.PropertyToID("_maskPos3");
    private static readonly int ShaderStatus3 = Shader.PropertyToID("_status3");


    private static readonly int ShaderMaskSize = Shader.PropertyToID("_TrueVisionMaskSize");

    /// <summary>
    /// Negative infinity and 0.01 hold until something assigns real arrow data.
    /// </summary>
    public static Vector3 maskPosition1 = Vector3.negativeInfinity;
    public static float maskStatus1 = 0.01f;

    public static Vector3 maskPosition2 = Vector3.negativeInfinity;
    public static float maskStatus2 = 0.01f;

    public static Vector3 maskPosition3 = Vector3.negativeInfinity;
    public static float maskStatus3 = 0.01f;

    /// <summary>
    /// When set, the matching arrow's position and status come from the two fields below instead of
    /// the statics, and the inspector shows those fields only then.
    /// </summary>
    [SerializeField] private bool overrideArrow1;
    [SerializeField, ShowIf(nameof(overrideArrow1))] private Vector3 maskPosition1Override = Vector3.negativeInfinity;
    [SerializeField, ShowIf(nameof(overrideArrow1))] private float maskStatus1Override = 0.01f;
    [SerializeField] private bool overrideArrow2;
    [SerializeField, ShowIf(nameof(overrideArrow2))] private Vector3 maskPosition2Override = Vector3.negativeInfinity;
    [SerializeField, ShowIf(nameof(overrideArrow2))] private float maskStatus2Override = 0.01f;
    [SerializeField] private bool overrideArrow3;
    [SerializeField, ShowIf(nameof(overrideArrow3))] private Vector3 maskPosition3Override = Vector3.negativeInfinity;
    [SerializeField, ShowIf(nameof(overrideArrow3))] private float maskStatus3Override = 0.01f;
    [SerializeField] private float maskSize = 0.02f;

    private Renderer _renderer;
    private MaterialPropertyBlock[] _properties;

    private void Start()
    {
        if (!TryGetComponent(out _renderer))
        {
            // Disabling stops LateUpdate, which reads _renderer without a null check.
            enabled = false;
            return;
        }

        // One block per shared material lets a sprite shape renderer hold separate values for each
        // material index.
        _properties = new MaterialPropertyBlock[_renderer.sharedMaterials.Length];
        for (int i = 0; i < _renderer.sharedMaterials.Length; i++)
        {
            _properties[i] = new MaterialPropertyBlock();
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update, so static values changed during this frame's Updates
    /// reach the renderer in the same frame.
    /// </summary>
    private void LateUpdate()
    {
        // Off-screen renderers are skipped; their blocks are refreshed once they are visible
        // again.
        if (!_renderer.isVisible) return;
        if (_renderer is SpriteShapeRenderer)
            for (int i = 0; i < _properties.Length; i++)
            {
                // Reading the existing block first keeps properties that other code set on this
                // material index.
                _renderer.GetPropertyBlock(_properties[i], i);

                if (overrideArrow1)
                {
                    _properties[i].SetVector(ShaderMaskPos1, maskPosition1Override);
                    _properties[i].SetFloat(ShaderStatus1, maskStatus1Override);
                }
                else
                {
                    _properties[i].SetVector(ShaderMaskPos1, maskPosition1);
                    _properties[i].SetFloat(ShaderStatus1, maskStatus1);
                }

                if (overrideArrow2)
                {
                    _properties[i].SetVector(ShaderMaskPos2, maskPosition2Override);
                    _properties[i].SetFloat(ShaderStatus2, maskStatus2Override);
                }
                else
                {
                    _properties[i].SetVector(ShaderMaskPos2, maskPosition2);
                    _properties[i].SetFloat(ShaderStatus2, maskStatus2);
                }

                if (overrideArrow3)
                {
                    _properties[i].SetVector(ShaderMaskPos3, maskPosition3Override);
                    _properties[i].SetFloat(ShaderStatus3, maskStatus3Override);
                }
                else
                {
                    _properties[i].SetVector(ShaderMaskPos3, maskPosition3);
                    _properties[i].SetFloat(ShaderStatus3, maskStatus3);
                }

                // Mask size has no per-arrow override and is written the same for every material
                // index.
                _properties[i].SetFloat(ShaderMaskSize, maskSize);
                _renderer.SetPropertyBlock(_properties[i], i);
            }
        else
        {
            // Renderers other than sprite shapes use one block for the whole renderer, so only the
            // first array entry is used.
            _renderer.GetPropertyBlock(_properties[0]);

            if (overrideArrow1)
            {
                _properties[0].SetVector(ShaderMaskPos1, maskPosition1Override);
                _properties[0].SetFloat(ShaderStatus1, maskStatus1Override);
            }
            else
            {
                _properties[0].SetVector(ShaderMaskPos1, maskPosition1);
                _properties[0].SetFloat(ShaderStatus1, maskStatus1);
            }

            if (overrideArrow2)
            {
                _properties[0].SetVector(ShaderMaskPos2, maskPosition2Override);
                _properties[0].SetFloat(ShaderStatus2, maskStatus2Override);
            }
            else
            {
                _properties[0].SetVector(ShaderMaskPos2, maskPosition2);
                _properties[0].SetFloat(ShaderStatus2, maskStatus2);
            }

            if (overrideArrow3)
            {
                _properties[0].SetVector(ShaderMaskPos3, maskPosition3Override);
                _properties[0].SetFloat(ShaderStatus3, maskStatus3Override);
            }
            else
            {
                _properties[0].SetVector(ShaderMaskPos3, maskPosition3);
                _properties[0].SetFloat(ShaderStatus3, maskStatus3);
            }

            _properties[0].SetFloat(ShaderMaskSize, maskSize);
            // Applying without an index sets the block on the renderer as a whole.
            _renderer.SetPropertyBlock(_properties[0]);
        }
    }
}
