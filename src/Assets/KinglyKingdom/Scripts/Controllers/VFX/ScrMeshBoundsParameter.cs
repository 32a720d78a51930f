/*
 * Overrides a mesh's bounds, in edit mode too: either once with fixedBounds, after which the
 * component disables itself, or every frame with a square box sized from meshScale.
 */
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteAlways]
public class ScrMeshBoundsParameter : MonoBehaviour
{
    private Mesh _mesh;
    private MeshFilter _filter;
    [SerializeField] private float meshScale = 1;
    private Bounds _bounds;
    [SerializeField] private bool fixedSize;
    [SerializeField] private Bounds fixedBounds;
    // Start is called before the first frame update
    void Start()
    {
        _filter = GetComponent<MeshFilter>();
        _mesh = _filter.mesh;
        _bounds = _mesh.bounds;
        if (!fixedSize) return;
        _mesh.bounds = fixedBounds;
        enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Centered at the local origin; meshScale 1.5 gives size (3, 3, 1).
        _bounds = new Bounds(new Vector3(), new Vector3(meshScale * 2, meshScale * 2, 1));
        _mesh.bounds = _bounds;
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawCube(_bounds.center, _bounds.size);

    }
}
