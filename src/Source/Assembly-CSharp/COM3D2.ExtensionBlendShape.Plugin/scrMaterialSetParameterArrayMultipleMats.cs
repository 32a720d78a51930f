/*
 * Pushes shader parameters to one or more renderers through one shared MaterialPropertyBlock.
 * OnEnable builds the block from the start parameters, drawing random values from ranges for
 * numbers, and applies it to the renderers. Then, each LateUpdate and on inspector edits, the
 * block is re-read from the first renderer and refreshed from the update parameters. These copy a
 * transform's position, rotation or scale, or the sprite's UV rect, and the block is written back
 * to every renderer, so all renderers share the first one's values.
 */
using UnityEngine;
using System;
using NaughtyAttributes;

[ExecuteAlways]
public class scrMaterialSetParameterArrayMultipleMats : MonoBehaviour
{
    /// <summary>
    /// Applied once per enable; each entry names a shader property, and its type decides which
    /// field supplies the value.
    /// </summary>
    [SerializeField] private StartParameter[] startparameters = new StartParameter[0];
    [SerializeField] private UpdateParameter[] updateparameters = new UpdateParameter[0];

    /// <summary>
    /// type picks the field used; the Is... properties let ShowIf display only that field, and
    /// AllowNesting makes those attributes work inside this nested serializable class.
    /// </summary>
    [Serializable]
    private class StartParameter
    {
        public VariableType type;

        public string paramName;
            
        /// <summary>
        /// This is a float range: OnEnable draws a value between x and y, both ends included.
        /// </summary>
        [MinMaxSlider(-200f, 200f)]
        [ShowIf("IsFloat")]
        [AllowNesting]
        public Vector2 randomSeed;
        /// <summary>
        /// Random.Range with ints excludes the upper bound, so (1, 5) yields 1 to 4.
        /// </summary>
        [ShowIf("IsInt")]
        [AllowNesting]
        public Vector2Int intVar;
        /// <summary>
        /// Used for SpriteUVs only when no SpriteRenderer has been found yet.
        /// </summary>
        [ShowIf("IsUVs")]
        [AllowNesting]
        public Sprite spriteVar;
        [ShowIf("IsVector")]
        [AllowNesting]
        public Vector4 vectorVar;
        [ShowIf("IsTexture")]
        [AllowNesting]
        public Texture textureVar;
        [ShowIf("IsColor")]
        [AllowNesting]
        public Color colorVar;

        
        private bool IsFloat => type == VariableType.Float;
        private bool IsInt => type == VariableType.Int;
        private bool IsUVs => type == VariableType.SpriteUVs;
        private bool IsVector => type == VariableType.Vector;
        private bool IsTexture => type == VariableType.Texture;
        private bool IsColor => type == VariableType.Color;
        
        
        public enum VariableType
        {
            Float, Int, SpriteUVs, Vector, Texture, Color
        }
    }

    /// <summary>
    /// One per-frame binding: each name field that is not empty writes its value under that name,
    /// so one entry can feed several properties from one transform.
    /// </summary>
    [Serializable]
    private class UpdateParameter
    {
        public string floatParamName;
        public string positionParamName;
        public string rotationParamName;
        public string scaleParamName;
        public string lossyScaleParamName;
        public float floatValue;
        public bool UVs;
        public string uvParam;
        public Transform transform;
    }
    
    /// <summary>
    /// Created in OnEnable; LateUpdate and OnValidate do nothing while it is null.
    /// </summary>
    private MaterialPropertyBlock properties;

    /// <summary>
    /// When it is unset or empty, OnEnable fills it with every Renderer on this GameObject.
    /// </summary>
    [SerializeField] private Renderer[] rend;
    /// <summary>
    /// Holds a SpriteRenderer found among rend; SpriteUVs start values and the UVs update read its
    /// sprite.
    /// </summary>
    private SpriteRenderer sprRend;

    private void OnEnable()
    {
        
        // The block is new rather than read from a renderer, so it replaces any per-renderer
        // values set before enabling.
        properties = new MaterialPropertyBlock();
        foreach (var param in startparameters)
        {
            switch (param.type)
            {
                case StartParameter.VariableType.Float:
                    var randomSeed = UnityEngine.Random.Range(param.randomSeed.x, param.randomSeed.y);
                    properties.SetFloat(param.paramName, randomSeed);
                    break;
                case StartParameter.VariableType.Int:
                    var randomSeedInt = UnityEngine.Random.Range(param.intVar.x, param.intVar.y);
                    properties.SetInt(param.paramName, randomSeedInt);
                    break;
                case StartParameter.VariableType.SpriteUVs:
                    Sprite sprite;
                    if (sprRend != null)
                    {
                        sprite = sprRend.sprite;
                    }
                    else
                    {
                        sprite = param.spriteVar;
                    }
                    var uvs = getUVs(sprite);
                    // Start UVs keep positive offsets, unlike the update path, which negates x and
                    // y.
                    properties.SetVector(param.paramName, new Vector4(uvs.x, uvs.y, uvs.width, uvs.height));
                    break;
                case StartParameter.VariableType.Vector:
                    properties.SetVector(param.paramName, param.vectorVar);
                    break;
                case StartParameter.VariableType.Texture:
                    properties.SetTexture(param.paramName, param.textureVar);
                    break;
                case StartParameter.VariableType.Color:
                    properties.SetColor(param.paramName, param.colorVar);
                    break;
            }
            
            
            if (rend == null || rend.Length == 0) rend = GetComponents<Renderer>();
            if (rend.Length != 0)
            {
                foreach (var r in rend)
                {
                    if (r is SpriteRenderer spr)
                    {
                        sprRend = r.gameObject.GetComponent<SpriteRenderer>();
                    }
                    r.SetPropertyBlock(properties);
                }
            }
        }
    }

    private void OnValidate()
    {
        // Runs on inspector edits and applies the update parameters at once instead of waiting for
        // LateUpdate.
        if (!enabled || properties == null || rend.Length == 0) return;
        
        // Starting from the first renderer's block keeps the start values and anything else
        // already set on it.
        rend[0].GetPropertyBlock(properties);
        foreach (var param in updateparameters)
        {
            if (param.floatParamName != "")
            {
                properties.SetFloat(param.floatParamName, param.floatValue);
            }
            if (param.positionParamName != "")
            {
                properties.SetVector(param.positionParamName, param.transform.position);
            }
            if (param.rotationParamName != "")
            {
                properties.SetVector(param.rotationParamName, param.transform.rotation.eulerAngles);
            }
            if (param.scaleParamName != "")
            {
                properties.SetVector(param.scaleParamName, param.transform.localScale);
            }
            
            if (param.lossyScaleParamName != "")
            {
                properties.SetVector(param.lossyScaleParamName, param.transform.lossyScale);
            }
            
            if (param.UVs)
            {
                Sprite sprite = sprRend.sprite;
                // Offsets are negated before upload: a sprite at UV (0.25, 0.5) is sent as (-0.25,
                // -0.5, w, h).
                var uvX = -getUVs(sprite).x;
                var uvY = -getUVs(sprite).y;
                var uvW = getUVs(sprite).width;
                var uvH = getUVs(sprite).height;
                properties.SetVector(param.uvParam, new Vector4(uvX,uvY, uvW, uvH));
            }
        }
        foreach (var r in rend)
        {
            r.SetPropertyBlock(properties);
        } 
    }

    /// <summary>
    /// This is the same refresh as OnValidate; it runs after all Update calls, so transforms moved
    /// this frame are captured.
    /// </summary>
    private void LateUpdate()
    {
        if (!enabled || properties == null) return;
        
        if (updateparameters.Length != 0 && rend.Length != 0)
        {
            rend[0].GetPropertyBlock(properties);
            foreach (var param in updateparameters)
            {
                if (param.floatParamName != "")
                {
                    properties.SetFloat(param.floatParamName, param.floatValue);
                }
                if (param.positionParamName != "")
                {
                    properties.SetVector(param.positionParamName, param.transform.position);
                }
                if (param.rotationParamName != "")
                {
                    properties.SetVector(param.rotationParamName, param.transform.rotation.eulerAngles);
                }
                if (param.scaleParamName != "")
                {
                    properties.SetVector(param.scaleParamName, param.transform.localScale);
                }
                
                if (param.lossyScaleParamName != "")
                {
                    properties.SetVector(param.lossyScaleParamName, param.transform.lossyScale);
                }
                
                if (param.UVs)
                {
                    Sprite sprite = sprRend.sprite;
                    var uvX = -getUVs(sprite).x;
                    var uvY = -getUVs(sprite).y;
                    var uvW = getUVs(sprite).width;
                    var uvH = getUVs(sprite).height;
                    properties.SetVector(param.uvParam, new Vector4(uvX,uvY, uvW, uvH));
                }
            }
            foreach (var r in rend)
            {
                r.SetPropertyBlock(properties);
            } 
        }
    }

    /// <summary>
    /// Converts the sprite's pixel rect to 0..1 UV space: rect (64, 32, 32, 32) on a 256x128
    /// texture gives (0.25, 0.25, 0.125, 0.25). A null sprite yields a zero rect.
    /// </summary>
    private Rect getUVs(Sprite sprite)
    {
        if ( sprite == null ) 
            return (new Rect());

        Rect uvRect = sprite.rect;

        uvRect.x /= sprite.texture.width;
        uvRect.width /=  sprite.texture.width;

        uvRect.y /= sprite.texture.height;
        uvRect.height /= sprite.texture.height;

        return uvRect;
    }
}
