/*
 * Draws a line through a list of transforms, in edit mode too. Awake sizes the point count to the
 * targets, and while updatePoints is set, each Update copies every target's world position into
 * the matching point.
 */
using UnityEngine;

[ExecuteAlways]
public class LineRendererTarget : MonoBehaviour
{
    [SerializeField] private LineRenderer _lineRenderer;
    [SerializeField] private bool updatePoints;
    [SerializeField] public Transform[] targets;

    [NaughtyAttributes.Button("Awake")]
    private void Awake()
    {
        if (_lineRenderer == null)
            _lineRenderer = GetComponent<LineRenderer>();
        _lineRenderer.positionCount = targets.Length;
    }

    private void Update()
    {
        if (!updatePoints || _lineRenderer == null)
            return;
        for (var i = 0; i < targets.Length; i++)
            _lineRenderer.SetPosition(i, targets[i].position);
    }
}
