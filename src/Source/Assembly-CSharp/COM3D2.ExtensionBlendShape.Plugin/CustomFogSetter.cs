/*
 * Tints this renderer's fog once, in Start, from its z position relative to the camera depth held
 * by MaterialManager. It writes a blend amount and a colour through a MaterialPropertyBlock, so
 * the shared material stays unchanged. Moving the object later does not update the values.
 */
using UnityEngine;

public class CustomFogSetter : MonoBehaviour
{
    private static readonly int FogColor = Shader.PropertyToID("FogColor");
    private static readonly int FogColorLerp = Shader.PropertyToID("FogColorLerp");


    private MaterialPropertyBlock _properties;
    private Renderer _rend;
    
    // Start is called before the first frame update
    void Start()
    {
        _rend = GetComponent<Renderer>();
        _properties = new MaterialPropertyBlock();
        // Reading the existing block first keeps values that other components already put on this
        // renderer.
        _rend.GetPropertyBlock(_properties);
        ApplyDepthFog(_properties);
        _rend.SetPropertyBlock(_properties);
    }
    
    private void ApplyDepthFog(MaterialPropertyBlock matProperties)
    {
        float fogLerpValue;
        
        
        Color fogColor;
        var fadeLengthBack = Mathf.Abs(MaterialManager.Instance.FadeLengthBack);
        // This value is forced negative so the front range lies on the near side. InverseLerp
        // clamps to 0..1: with camZ 0, a front length of 10 and z -5, the result is 0.5.
        var fadeLengthFront = Mathf.Abs(MaterialManager.Instance.FadeLengthFront) * -1;
        var camZ = MaterialManager.Instance.CamZ;
        
        if(transform.position.z >= camZ) 
        { 
            fogLerpValue = Mathf.InverseLerp(camZ, fadeLengthBack, transform.position.z);
            fogColor =  MaterialManager.Instance.ColorDistanceDecayBack;
        }
        else 
        { 
            fogLerpValue = Mathf.InverseLerp(camZ, fadeLengthFront, transform.position.z);
            fogColor = MaterialManager.Instance.ColorDistanceDecayFront;
        }
        
        matProperties.SetFloat(FogColorLerp, fogLerpValue);
        matProperties.SetColor(FogColor, fogColor);
    }
}
