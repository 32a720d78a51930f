/*
 * Feeds up to three arrow positions, rotations and mask fades into global shader variables.
 * Instances share a static three-slot table: each claims the first free slot on its first Update
 * and from then on writes its transform to that slot's globals every frame. StartMaskLerp tweens
 * the slot's mask value down to -10 and destroys the object when done; DestroyObject hands the
 * slot to a new object that finishes the fade.
 */
using DG.Tweening;
using UnityEngine;

public class scrMaterialArrowMaskUpdater : MonoBehaviour
{
    private static readonly int ShaderArrowPos1 = Shader.PropertyToID("arrowPos1");
    private static readonly int ShaderArrowPos2 = Shader.PropertyToID("arrowPos2");
    private static readonly int ShaderArrowPos3 = Shader.PropertyToID("arrowPos3");

    private static readonly int ShaderArrowRot1 = Shader.PropertyToID("arrowRot1");
    private static readonly int ShaderArrowRot2 = Shader.PropertyToID("arrowRot2");
    private static readonly int ShaderArrowRot3 = Shader.PropertyToID("arrowRot3");
    
    private static readonly int ShaderMaskState1 = Shader.PropertyToID("maskState1");
    private static readonly int ShaderMaskState2 = Shader.PropertyToID("maskState2");
    private static readonly int ShaderMaskState3 = Shader.PropertyToID("maskState3");

    /// <summary>
    /// Slot owners; a destroyed owner compares equal to null under Unity's == overload, so its slot
    /// becomes free again.
    /// </summary>
    private static readonly scrMaterialArrowMaskUpdater[] _arrows = new scrMaterialArrowMaskUpdater[3];

    [SerializeField] private float materialMaskLerpDuration;

    /// <summary>
    /// -1 means no slot is claimed yet; Update keeps retrying each frame while all three slots are
    /// taken.
    /// </summary>
    private int _arrowIndex = -1;
    private float _currentMaterialMaskLerp = 1;
    private float _maskLerpStartTime;
    private Transform _transform;
    private Tweener _maskTweener;

    private void Awake()
    {
        _transform = transform;
    }

    private void Update()
    {
        if (_arrowIndex < 0)
        {
            for (int i = 0; i < _arrows.Length; i++)
            {
                if (_arrows[i] == null)
                {
                    _arrows[i] = this;
                    _arrowIndex = i;
                    UpdateMaskValues();
                    UpdateValues();
                    break;
                }

                _arrowIndex = -1;
            }
        }
        else
        {
            UpdateValues();
        }
    }

    private void UpdateMaskValues()
    {
        switch (_arrowIndex)
        {
            case 0:
                Shader.SetGlobalFloat(ShaderMaskState1, _currentMaterialMaskLerp);
                break;
            case 1:
                Shader.SetGlobalFloat(ShaderMaskState2, _currentMaterialMaskLerp);
                break;
            case 2:
                Shader.SetGlobalFloat(ShaderMaskState3, _currentMaterialMaskLerp);
                break;
        }
    }

    private void UpdateValues()
    {
        switch (_arrowIndex)
        {
            case 0:
                Shader.SetGlobalVector(ShaderArrowPos1, _transform.position);
                // Rotation is sent in radians, so 90 degrees becomes about 1.571.
                Shader.SetGlobalFloat(ShaderArrowRot1, _transform.rotation.eulerAngles.z * Mathf.Deg2Rad);
                break;
            case 1:
                Shader.SetGlobalVector(ShaderArrowPos2, _transform.position);
                Shader.SetGlobalFloat(ShaderArrowRot2, _transform.rotation.eulerAngles.z * Mathf.Deg2Rad);
                break;
            case 2:
                Shader.SetGlobalVector(ShaderArrowPos3, _transform.position);
                Shader.SetGlobalFloat(ShaderArrowRot3, _transform.rotation.eulerAngles.z * Mathf.Deg2Rad);
                break;
        }
    }

    /// <summary>
    /// A negative duration selects the serialized materialMaskLerpDuration; each tween step stores
    /// the value and pushes it to this slot's mask global.
    /// </summary>
    public void StartMaskLerp(float initialValue = 1f, float duration = -1f)
    {
        _maskLerpStartTime = Time.time;
        if (duration < 0f)
            _maskTweener = DOVirtual.Float(initialValue, -10, materialMaskLerpDuration, value =>
            {
                _currentMaterialMaskLerp = value;
                UpdateMaskValues();
            });
        else
        {
            _maskTweener = DOVirtual.Float(initialValue, -10, duration, value =>
            {
                _currentMaterialMaskLerp = value;
                UpdateMaskValues();
            });
        }

        _maskTweener.OnComplete(() => Destroy(gameObject));
    }

    public void DestroyObject()
    {
        if (_arrowIndex < 0)
            return;
        // Stops the running fade so only the new object drives this slot's mask value.
        _maskTweener?.Kill();
        // AddComponent runs the new component's Awake at once, so its cached transform is ready;
        // it gets this slot and this duration, since a fresh component has no serialized duration,
        // and continues the fade from the current value.
        GameObject newObject = new GameObject {transform = {position  = transform.position, rotation = transform.rotation, localScale = transform.localScale}};
        scrMaterialArrowMaskUpdater newComponent = newObject.AddComponent<scrMaterialArrowMaskUpdater>();
        _arrows[_arrowIndex] = newComponent;
        newComponent._arrowIndex = _arrowIndex;
        newComponent.StartMaskLerp(_currentMaterialMaskLerp, materialMaskLerpDuration);
    }
}
