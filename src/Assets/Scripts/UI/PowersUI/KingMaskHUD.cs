/*
 * Each frame, after all Update calls, converts the king's world position to main camera viewport
 * coordinates (0 to 1 across the screen). It then publishes them as global shader floats for any
 * material that reads _KingPosX and _KingPosY.
 */
using UnityEngine;
using UnityEngine.UI;

public class KingMaskHUD : MonoBehaviour
{
    [SerializeField] private Material[] maskMaterials;
    [SerializeField] private Image[] images;
    private Camera _mainCamera;

    private static readonly int KingPosX = Shader.PropertyToID("_KingPosX");
    private static readonly int KingPosY = Shader.PropertyToID("_KingPosY");

    void Start()
    {
        _mainCamera = Camera.main;
    }

    private void LateUpdate()
    {
        Vector2 kingPos = _mainCamera.WorldToViewportPoint(KingVariables._theKing.transform.position);
        Shader.SetGlobalFloat(KingPosX, kingPos.x);
        Shader.SetGlobalFloat(KingPosY, kingPos.y);
    }
    
}
