/*
 * Holds one shader parameter setting for scrMaterialSetParametersMaster, which gathers every such
 * component on its GameObject, so one is added per property. The type picks the value used at
 * enable time; the update fields name properties the master refreshes each frame from a transform
 * or the sprite's UVs.
 */
using UnityEngine;
using NaughtyAttributes;

public class scrMaterialSetParametersData : MonoBehaviour
{
    [Header("Start Parameters")]
    public VariableType type;
    public string paramName;

    /// <summary>
    /// This range is shared: it gives the random float for Float and the random start frame for
    /// SpriteAnimation.
    /// </summary>
    [MinMaxSlider(-200f, 200f)]
    public Vector2 randomSeed;

    [ShowIf("IsInt")]
    public Vector2Int intVar;

    [ShowIf("IsVector")]
    public Vector4 vectorVar;

    [ShowIf("IsTexture")]
    public Texture textureVar;

    [ShowIf("IsColor")]
    public Color colorVar;

    private bool IsFloat => type == VariableType.Float;
    private bool IsInt => type == VariableType.Int;
    private bool IsVector => type == VariableType.Vector;
    private bool IsTexture => type == VariableType.Texture;
    private bool IsColor => type == VariableType.Color;
    private bool IsAnim => type == VariableType.SpriteAnimation;

    [ShowIf("IsAnim")]
    public Sprite[] spritesVar = new Sprite[0];
    [ShowIf("IsAnim")]
    public float fps;


    [Header("Update Parameters")]
    public string positionParamName;
    public string rotationParamName;
    public string scaleParamName;
    public bool UVs;
    public string uvParam;
    public Transform transform;

    public enum VariableType
    {
        Float, Int, SpriteUVs, Vector, Texture, Color, SpriteAnimation
    }
}
