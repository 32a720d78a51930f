/*
 * Toggles a group of moving decorations. CanRotation enables every PendulumMovement and
 * CFX_AutoRotate under this object, inactive children included, and scrolls the two rope
 * renderers. DisableRotation turns them off and stops the scroll, and Start begins in the disabled
 * state.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;
using UnityEngine.U2D;

public class ActiveRotation : MonoBehaviour
{
    PendulumMovement[] _gameObjectsWithPendulum;
    CFX_AutoRotate[] _gameObjectsWhitRotate;
    MovingPlatform _movingPlatform;
    

    public SpriteShapeRenderer rope1, rope2;
    void Start()
    {
        DisableRotation();
    }

    public void CanRotation()
    {
        _gameObjectsWithPendulum =  GetComponentsInChildren<PendulumMovement>(true);
        _gameObjectsWhitRotate = GetComponentsInChildren<CFX_AutoRotate>(true);
        
        
        Ropes(-0.28f);
        foreach (var vfxGO in _gameObjectsWhitRotate)
        {
            vfxGO.enabled = true;
        }
        
        foreach (var pendulum in _gameObjectsWithPendulum)
        {
            pendulum.enabled = true;
        }
        
    }

    /// <summary>
    /// Children are looked up again on each call, so objects added since Start are also covered.
    /// </summary>
    public void DisableRotation()
    {
        _gameObjectsWithPendulum =  GetComponentsInChildren<PendulumMovement>(true);
        _gameObjectsWhitRotate = GetComponentsInChildren<CFX_AutoRotate>(true);
        
        Ropes(0);
        foreach (var vfxGO in _gameObjectsWhitRotate)
        {
            vfxGO.enabled = false;
        }
        
        foreach (var pendulum in _gameObjectsWithPendulum)
        {
            pendulum.enabled = false;
        }

        
    }

    void Ropes(float value)
    {
        // One block serves both ropes. GetPropertyBlock refills it from each renderer first, so
        // each rope keeps its own overrides and only _XScrollSpeed changes, without editing the
        // shared material.
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        
        
        if (rope1 != null)
        {
            rope1.GetPropertyBlock(block);
            block.SetFloat("_XScrollSpeed", value);
            rope1.SetPropertyBlock(block);
        }
        
        
        if (rope2 != null)
        {
            rope2.GetPropertyBlock(block);
            block.SetFloat("_XScrollSpeed", value);
            rope2.SetPropertyBlock(block);
        }
    }
}
