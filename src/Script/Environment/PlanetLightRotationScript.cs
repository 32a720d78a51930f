/*
 * Rotates this transform around Z through the shared CFX_AutoRotateJobManager list while enabled.
 * It puts back the rotation captured at Awake on player respawn or on a Respawn event.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class PlanetLightRotationScript : MonoBehaviour, Respawnable, MMEventListener<CorgiEngineEvent>
{
    [InfoBox("La rotación va al revés because lolailo")] public float rotationSpeed = 3f;
    
    private Quaternion originalTranform;
    private RotationConfig _rotationConfig;
    
    private void Awake()
    {
        CFX_AutoRotateJobManager.Create();
        // Captured before any config is registered, so it is the scene's starting rotation.
        originalTranform = transform.rotation;
    }
    
    protected virtual void OnEnable()
    {
        this.MMEventStartListening();
        
        // Speed is negated and converted to radians: 3 becomes about -0.0524 on Z.
        _rotationConfig = new RotationConfig(transform, new Vector3(0f, 0f, -rotationSpeed) * Mathf.Deg2Rad, true, true);
        CFX_AutoRotateJobManager.RotateConfigs.Add(_rotationConfig);
    }
    
    protected virtual void OnDisable()
    {
        this.MMEventStopListening();
        
        // Removes the same instance added in OnEnable; each enable creates a new config.
        CFX_AutoRotateJobManager.RotateConfigs.Remove(_rotationConfig);
    }

    public void OnPlayerRespawn(CheckPoint checkpoint, Character player)
    {
        transform.rotation = originalTranform;
    }

    public void OnMMEvent(CorgiEngineEvent eventType)
    {
        switch(eventType.EventType)
        {
            case  CorgiEngineEventTypes.Respawn :
                transform.rotation = originalTranform;
                break;
        }
    }
}
