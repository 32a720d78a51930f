/*
 * Copies three inspector values (speed, normal strength and base color) into this object's
 * renderer through a MaterialPropertyBlock. This lets the renderer draw with its own values while
 * the shared material asset stays unchanged. Start applies them once. The inspector buttons apply
 * them again, reload them from the material, or refresh every MaterialParameters component in the
 * scene.
 */
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class WaterfallMaterialParameters : MonoBehaviour
{
    private static readonly int ShaderSpeed = Shader.PropertyToID("_Speed");
    private static readonly int ShaderNormalStrength = Shader.PropertyToID("_NormalStrength");
    private static readonly int ShaderColorBase = Shader.PropertyToID("_ColorBase");

    [SerializeField] private float speed;
    [SerializeField] private float normalStrength;
    [SerializeField] private Color colorBase;
    
    private void Start()
    {
        ApplyProperties();
    }
    
    [Button("Aplicar Cambios")]
    public void ApplyProperties()
    {
        Renderer objectRenderer = GetComponent<Renderer>();
        MaterialPropertyBlock properties = new MaterialPropertyBlock();
        // Reading the existing block first keeps any other overrides already set on this renderer,
        // so only these three properties change.
        objectRenderer.GetPropertyBlock(properties);
        properties.SetFloat(ShaderSpeed, speed);
        
        properties.SetFloat(ShaderNormalStrength, normalStrength);
        
        properties.SetColor(ShaderColorBase, colorBase);
        objectRenderer.SetPropertyBlock(properties);
    }
    
    [Button("Aplicar A Cada Objeto Su Configuración")]
    public void ApplyPropertiesToAll()
    {
        // Finds the active MaterialParameters components in loaded scenes and has each re-apply
        // its own settings; it doesn't touch this component's values.
        MaterialParameters[] found = FindObjectsOfType<MaterialParameters>();
        foreach (MaterialParameters parameters in found)
        {
            parameters.ApplyProperties();
        }
    }
    
    [Button("Reiniciar Valores")]
    public void LoadDefaultProperties()
    {
        Renderer objectRenderer = GetComponent<Renderer>();
        MaterialPropertyBlock properties = new MaterialPropertyBlock();
        objectRenderer.GetPropertyBlock(properties);
        
        // The defaults are read from the material itself rather than the property block, so
        // applying them replaces this renderer's earlier overrides with the material's values.
        Material currentMaterial = objectRenderer.material;

        speed = currentMaterial.GetFloat(ShaderSpeed);
        
        normalStrength = currentMaterial.GetFloat(ShaderNormalStrength);
        
        colorBase = currentMaterial.GetColor(ShaderColorBase);
        
        ApplyProperties();
    }
}
