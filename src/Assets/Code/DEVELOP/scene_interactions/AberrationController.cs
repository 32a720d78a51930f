using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class AberrationController : MonoBehaviour
{
    public GameObject regularCamera;
    private List<VolumeComponent> _listaComponents;
    private ChromaticAberration _aberrationComponent;


    void Start()
    {
        ExtractIntensity();
    }

    /// <summary>
    /// Keeps the last ChromaticAberration found in the profile. If there is none, the field stays
    /// null and every intensity setter throws.
    /// </summary>
    public void ExtractIntensity()
    {
        _listaComponents = regularCamera.GetComponent<Volume>().profile.components;
        
        foreach (var component in _listaComponents)
        {
            if(component is ChromaticAberration)
            {
                _aberrationComponent = (ChromaticAberration)component;
            }
        }
    }

    public void AberrationIntensity05()
    {
        _aberrationComponent.intensity.value = 0;

        StartCoroutine(AberrationIntensity0To05());
    }

    /// <summary>
    /// Ramps 0 to 0.3. A step of 0.5 × deltaTime makes it last about 2 s. The loop stops once i
    /// passes 1, so the last value set is just under 0.3.
    /// </summary>
    IEnumerator AberrationIntensity0To05()
    {
        for (float i = 0f; i <= 1; i += 0.5f * Time.deltaTime)
        {
            _aberrationComponent.intensity.value = Mathf.Lerp(0f, 0.3f, i);
            yield return null;
        }
    }

    IEnumerator AberrationIntensity03To1()
    {
        // A step of 6 × deltaTime gives about 0.17 s.
        for (float i = 0f; i <= 1; i += 6 * Time.deltaTime)
        {
            _aberrationComponent.intensity.value = Mathf.Lerp(0.3f, 1f, i);
            yield return null;
        }
    }

    public void AberrationIntensity1()
    {
        _aberrationComponent.intensity.value = 1;
    }
    
    
    public void callCoroutine()
    {
        
        StartCoroutine(AberrationIntesity1to0());
    }
    
    IEnumerator AberrationIntesity1to0()
    {
        // Ramps 1 to 0 over about 2 s, ending just above 0.
        for (float i = 0f; i <= 1; i += 0.5f * Time.deltaTime)
        {
            _aberrationComponent.intensity.value = Mathf.Lerp(1f, 0f, i);
            yield return null;
        }
    }
}
