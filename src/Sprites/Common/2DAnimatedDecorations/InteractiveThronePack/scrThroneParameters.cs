/*
 * At Start, walks every descendant of this object depth-first and writes minZ and maxZ into the
 * property block of each SpriteRenderer it finds.
 */
using UnityEngine;


public class scrThroneParameters : MonoBehaviour
{
    private static readonly int ShaderCamZ = Shader.PropertyToID("_CamZ");
    private static readonly int MinZ = Shader.PropertyToID("_MinZ");
    private static readonly int MaxZ = Shader.PropertyToID("_MaxZ");

    MaterialPropertyBlock _properties;
    private float camZ;
    [SerializeField] private float minZ;
    [SerializeField] private float maxZ = 5f;

    void Start()
    {
        _properties = new MaterialPropertyBlock();
        GetChild(transform);
    }

    void GetChild(Transform father)
    {
        foreach (Transform child in father)
        {
            if(child.TryGetComponent(out SpriteRenderer r)){
                // A single block is reused for all renderers. GetPropertyBlock refills it from
                // each renderer, so any other overrides that renderer already has are kept and
                // values from the previous renderer don't carry over.
                r.GetPropertyBlock(_properties);
                _properties.SetFloat(MinZ, minZ);
                _properties.SetFloat(MaxZ, maxZ);
                r.SetPropertyBlock(_properties);
            }
            // Recursion happens whether or not the child has a renderer, so sprites nested under
            // plain transforms are still reached.
            GetChild(child);
        }
    }
}
