/*
 * Feeds a cube shader its per-object parameters through a property block: an optional random seed
 * taken from randomSeedRange, and a scale with each component clamped to zero or more. It also
 * widens the renderer's bounds to the scale plus two units, centred on the object. While the
 * object is selected in the editor, the parameters are refreshed and the bounds drawn as a gizmo.
 */
using NaughtyAttributes;
using UnityEngine;


[ExecuteAlways]
public class TrialCubeMaterialSettings : MonoBehaviour
{
    [SerializeField] private Vector3 cubeScale;
    [SerializeField] private Color _gizmoColor;
    [SerializeField] private bool randomizedSeed;
    [SerializeField] [MinMaxSlider(-100f, 100f)] [ShowIf(nameof(randomizedSeed))]
    private Vector2 randomSeedRange;

    private Renderer _renderer;
    private MaterialPropertyBlock _properties;

    private static readonly int CubeScale = Shader.PropertyToID("_CubeScale");
    private static readonly int RandomSeed = Shader.PropertyToID("_RandomSeed");

    private void Awake()
    {
        SetRandomSeed();
        SetParameters();
    }

    [Button]
    private void SetRandomSeed()
    {
        _renderer = GetComponent<Renderer>();
        if (_renderer == null || !randomizedSeed)
            return;

        _properties = new MaterialPropertyBlock();

        _renderer.GetPropertyBlock(_properties);

        _properties.SetFloat(RandomSeed, Random.Range(randomSeedRange.x, randomSeedRange.y));

        _renderer.SetPropertyBlock(_properties);
    }

    private void SetParameters()
    {
        _renderer = GetComponent<Renderer>();
        if (_renderer == null)
            return;

        // The block is filled from the renderer first, so a seed set earlier by SetRandomSeed
        // survives this write.
        _properties = new MaterialPropertyBlock();

        _renderer.GetPropertyBlock(_properties);

        _properties.SetVector(CubeScale, new Vector3(
            Mathf.Clamp(cubeScale.x, 0, float.PositiveInfinity),
            Mathf.Clamp(cubeScale.y, 0, float.PositiveInfinity),
            Mathf.Clamp(cubeScale.z, 0, float.PositiveInfinity)));

        _renderer.SetPropertyBlock(_properties);

        var cubeBounds = _renderer.bounds;

        // Example: a scale of (1, 3, 0) gives extents of (3, 5, 2).
        cubeBounds.extents = this.cubeScale + Vector3.one * 2;
        cubeBounds.center = transform.position;

        _renderer.bounds = cubeBounds;
    }

    private void OnDrawGizmosSelected()
    {
        SetParameters();
        Gizmos.color = _gizmoColor;
        Gizmos.DrawCube(_renderer.bounds.center, _renderer.bounds.extents);
    }
}
