/*
 * Hides this object's CanvasGroup (alpha 0) when GameManager raises pause or open-menu, and shows
 * it again (alpha 1) on resume or close-menu.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class UICanvasGroupAlphaOnPause : MonoBehaviour
{
    private CanvasGroup _canvasGroup;

    private void Awake()
    {
        TryGetComponent(out _canvasGroup);
    }

    private void OnEnable()
    {
        // Without a CanvasGroup no handlers are attached, since they would write through a null
        // reference.
        if (_canvasGroup == null)
        {
            return;
        }
        
        GameManager.OnPause += OnPause;
        GameManager.OnOpenMenu += OnPause;
        GameManager.OnResume += OnResume;
        GameManager.OnCloseMenu += OnResume;
    }

    private void OnDisable()
    {
        GameManager.OnPause -= OnPause;
        GameManager.OnOpenMenu -= OnPause;
        GameManager.OnResume -= OnResume;
        GameManager.OnCloseMenu -= OnResume;
    }
    
    private void OnPause()
    {
        _canvasGroup.alpha = 0f;
    }

    private void OnResume()
    {
        _canvasGroup.alpha = 1f;
    }
}
