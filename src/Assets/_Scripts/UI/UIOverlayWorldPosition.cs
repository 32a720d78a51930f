/*
 * Every frame, including in edit mode, moves a UI element to the main camera's screen projection
 * of either a fixed world point or a transform plus an offset.
 */
using NaughtyAttributes;
using UnityEngine;

[ExecuteAlways]
public class UIOverlayWorldPosition : MonoBehaviour
{
    [SerializeField] private bool relativePosition;
    
    [SerializeField, HideIf(nameof(relativePosition))] private Vector3 worldPosition;
    
    [SerializeField, ShowIf(nameof(relativePosition))] private Transform relativeTo;
    [SerializeField, ShowIf(nameof(relativePosition))] private Vector3 offset;
    
    private RectTransform _rectTransform;
    private Camera _camera;

    private void Awake()
    {
        _rectTransform = (RectTransform) transform;
        _camera = Camera.main;

        // Without a main camera the component disables itself, so Update never projects through a
        // null camera.
        enabled = _rectTransform != null && _camera != null;
    }

    private void Update()
    {
        if (relativePosition)
        {
            if (relativeTo == null)
            {
                return;
            }
           
            _rectTransform.position = _camera.WorldToScreenPoint(relativeTo.position + offset);
        }
        else
        {
            _rectTransform.position = _camera.WorldToScreenPoint(worldPosition);
        }
    }
}
