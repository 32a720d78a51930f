/*
 * Pushes shader values set in the inspector to this object's renderer through a
 * MaterialPropertyBlock. OnEnable applies every StartParameter once, rolling random values where
 * the type asks for them, and OnValidate repeats the same pass in the editor so edits show at
 * once. LateUpdate then rewrites the UpdateParameter values every frame, or disables the component
 * when there are none. With uiMask set, only the Image material and main camera are cached and
 * neither pass touches a property block.
 */
using System;
using Fungus;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class scrMaterialSetParameterArray : MonoBehaviour
{
        /// <summary>
        /// One value applied at enable. type picks which field is read; the ShowIf predicates below
        /// hide the others in the inspector, and AllowNesting lets those attributes work inside
        /// this nested array element. paramName is the shader property written, except that
        /// SpriteArray also writes the fixed _SpriteRect.
        /// </summary>
        [Serializable]
        private class StartParameter{
                /// <summary>
                /// Each value selects one branch of the switch in OnEnable and OnValidate;
                /// TextureArray and SpriteArray pick a random element on each pass.
                /// </summary>
                public enum VariableType{
                        Float,
                        Int,
                        SpriteUVs,
                        Vector,
                        Texture,
                        Color,
                        TransformPos,
                        TransformRot,
                        TransformScale,
                        TextureArray,
                        SpriteArray
                }

                public VariableType type;
                public string paramName;

                /// <summary>
                /// Float rolls a value between these two ends, each limited to -200..200 by the
                /// slider.
                /// </summary>
                [MinMaxSlider(-200, 200), ShowIf(nameof(IsFloat)), AllowNesting]
                public Vector2 randomSeed;
                /// <summary>
                /// Int uses x as the inclusive minimum and y as the exclusive maximum, so (2, 5)
                /// yields 2, 3 or 4.
                /// </summary>
                [ShowIf(nameof(IsInt)), AllowNesting]
                public Vector2Int intVar;
                [ShowIf(nameof(IsUVs)), AllowNesting]
                public Sprite spriteVar;
                [ShowIf(nameof(IsVector)), AllowNesting]
                public Vector4 vectorVar;
                [ShowIf(nameof(IsTexture)), AllowNesting]
                public Texture textureVar;
                [ShowIf(nameof(IsColor)), AllowNesting]
                public Color colorVar;
                /// <summary>
                /// Shared by the three transform types; when left empty, this object's own
                /// transform is used.
                /// </summary>
                [ShowIf(EConditionOperator.Or, nameof(IsTransformPos), nameof(IsTransformRot), nameof(IsTransformScale)), AllowNesting]
                public Transform targetTransform;
                [ShowIf(nameof(IsSpriteArray)), AllowNesting]
                public Sprite[] spriteArrayVar;
                [ShowIf(nameof(IsTexArray)), AllowNesting]
                public Texture[] textureArrayVar;

                /// <summary>
                /// Predicates used only by ShowIf; the switch reads type directly.
                /// </summary>
                bool IsFloat =>  type == VariableType.Float ;
                bool IsInt => type == VariableType.Int ;
                bool IsUVs => type == VariableType.SpriteUVs ;
                bool IsVector => type == VariableType.Vector ;
                bool IsTexture => type == VariableType.Texture ;
                bool IsTexArray => type == VariableType.TextureArray ;
                bool IsSpriteArray => type == VariableType.SpriteArray ;
                bool IsColor => type == VariableType.Color ;
                bool IsTransformPos => type == VariableType.TransformPos ;
                bool IsTransformRot => type == VariableType.TransformRot ;
                bool IsTransformScale => type == VariableType.TransformScale ;
        }
        /// <summary>
        /// Values rewritten every LateUpdate. Each non-empty property name is set on its own, so
        /// one entry can send float, position, rotation, scale and lossy scale together. transform
        /// chooses the source object and falls back to this one; UVs together with uvParam adds the
        /// renderer's current sprite rect.
        /// </summary>
        [Serializable]
        private class UpdateParameter{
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
        /// Empty by default; an empty startparameters writes nothing at enable, and an empty
        /// updateparameters makes LateUpdate disable the component.
        /// </summary>
        [SerializeField] private StartParameter[] startparameters = new StartParameter[0];
        [SerializeField] private UpdateParameter[] updateparameters = new UpdateParameter[0];
        /// <summary>
        /// Property ID for the rect written by SpriteArray entries, whatever their paramName.
        /// </summary>
        static readonly int SpriteRect = Shader.PropertyToID("_SpriteRect");
        private MaterialPropertyBlock _properties;
        private Renderer _renderer;
        private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// Set when the renderer is a SpriteRenderer, letting SpriteUVs and the UV updates read its
        /// current sprite.
        /// </summary>
        private bool _isSpriteRenderer;

        /// <summary>
        /// uiMask switches OnEnable to the Image path and keeps every block write from running.
        /// </summary>
        [SerializeField] bool uiMask;

        [SerializeField, ShowIf(nameof(uiMask))]
        bool uiCircle;

        private Material imgMat;
        private Camera cam;
        [SerializeField, ShowIf(nameof(uiMask))]
        private Transform circlePos;

        void OnEnable()
        {
                // UI path: caches the Image's material and the main camera and returns, so
                // _renderer and _properties stay null; OnValidate then exits at its guard and
                // LateUpdate skips all writes.
                if (uiMask)
                {
                        imgMat = GetComponent<Image>().material;
                        cam = Camera.main;
                        return;
                }
                else if (!(TryGetComponent(out _renderer)))
                {
                        // No Renderer: the component switches itself off, so no later pass runs
                        // without a block.
                        enabled = false;
                        return;
                }
                else
                {
                        _properties = new MaterialPropertyBlock();
                        
                        // Reading the existing block first keeps overrides already on the renderer
                        // instead of wiping them.
                        _renderer.GetPropertyBlock(_properties);
                }

                if (_renderer is SpriteRenderer spriteRenderer)
                {
                        _spriteRenderer = spriteRenderer;
                        _isSpriteRenderer = true;
                }

                // The block is reapplied after each entry; a later entry with the same paramName
                // overwrites an earlier one.
                foreach (var param in startparameters)
                {
                        switch (param.type)
                        {
                                case StartParameter.VariableType.Float:
                                       
                                        // Random.Range on floats includes both ends; equal ends
                                        // always give that value.
                                        float seed = UnityEngine.Random.Range(param.randomSeed.x, param.randomSeed.y);
                                        _properties.SetFloat(param.paramName, seed);
                                        break;
                                case StartParameter.VariableType.Int:
                                       
                                        int intVar = UnityEngine.Random.Range(param.intVar.x, param.intVar.y);
                                        _properties.SetInt(param.paramName, intVar);
                                        break;
                                case StartParameter.VariableType.SpriteUVs:
                                        Sprite sprite;
                                        // The renderer's own sprite wins; spriteVar is the
                                        // fallback for renderers that are not sprites or have an
                                        // empty sprite slot, and must be set in those cases.
                                        if (_isSpriteRenderer && _spriteRenderer.sprite != null)
                                        {
                                                sprite = _spriteRenderer.sprite;
                                        }
                                        else
                                        {
                                                sprite = param.spriteVar;
                                        }
                                        var rect = sprite.GetUVs();
                                        // The rect from GetUVs is packed as (x, y, width, height).
                                        _properties.SetVector(param.paramName, new Vector4(rect.x, rect.y, rect.width, rect.height));
                                        break;
                                case StartParameter.VariableType.Vector:
                                        _properties.SetVector(param.paramName, param.vectorVar);
                                        break;
                                case StartParameter.VariableType.Texture:
                                        _properties.SetTexture(param.paramName, param.textureVar);
                                        break;
                                case StartParameter.VariableType.Color:
                                        _properties.SetColor(param.paramName, param.colorVar);
                                        break;
                                case StartParameter.VariableType.TransformPos:
                                        // Unity's object truth test treats a missing or destroyed
                                        // targetTransform as false and falls back to this
                                        // transform; the position is in world space.
                                        _properties.SetVector(param.paramName,
                                                param.targetTransform
                                                ? param.targetTransform.position
                                                : transform.position);
                                        break;
                                case StartParameter.VariableType.TransformRot:
                                        // Rotation is sent as world Euler angles in degrees, so
                                        // the vector's w is 0.
                                        _properties.SetVector(param.paramName,
                                                param.targetTransform ?
                                                        param.targetTransform.rotation.eulerAngles
                                                        : transform.rotation.eulerAngles);
                                        break;
                                case StartParameter.VariableType.TransformScale:
                                        // Scale here is local, unlike the lossy scale option in
                                        // UpdateParameter.
                                        _properties.SetVector(param.paramName,
                                                param.targetTransform ?
                                                        param.targetTransform.localScale
                                                        : transform.localScale);
                                        break;
                                case StartParameter.VariableType.TextureArray:
                                         
                                        // Random.Range with ints excludes the upper end, so any
                                        // index from 0 to Length-1 can come up; the array needs at
                                        // least one texture.
                                        _properties.SetTexture(param.paramName,param.textureArrayVar[UnityEngine.Random.Range(0,param.textureArrayVar.Length)]);
                                break;
                                case StartParameter.VariableType.SpriteArray:

                                        // The rect comes from a randomly picked sprite, but the
                                        // texture written under paramName is always that of
                                        // element 0.
                                        var spriteRect = param.spriteArrayVar[UnityEngine.Random.Range(0,param.spriteArrayVar.Length)].GetUVs(); 
                                        _properties.SetVector(SpriteRect,
                                                new Vector4(spriteRect.x, spriteRect.y, spriteRect.width, spriteRect.height));
                                        _properties.SetTexture(param.paramName,param.spriteArrayVar[0].texture);
                                        break;
                        }
                        
                        _renderer.SetPropertyBlock(_properties);
                }
        }

       
        private void OnValidate()
        {
                // OnValidate can fire before OnEnable has built the block, or while the component
                // is disabled or on the UI path; all these cases skip.
                if (!enabled || _properties == null) return;
               
                // Repeats the OnEnable pass, so every inspector change also rerolls the random
                // Float, Int, TextureArray and SpriteArray values.
                foreach (var param in startparameters)
                {
                        switch (param.type)
                        {
                                case StartParameter.VariableType.Float:
                                       
                                        float seed = UnityEngine.Random.Range(param.randomSeed.x, param.randomSeed.y);
                                        _properties.SetFloat(param.paramName, seed);
                                        break;
                                case StartParameter.VariableType.Int:
                                       
                                        int intVar = UnityEngine.Random.Range(param.intVar.x, param.intVar.y);
                                        _properties.SetInt(param.paramName, intVar);
                                        break;
                                case StartParameter.VariableType.SpriteUVs:
                                        Sprite sprite;
                                        if (_isSpriteRenderer && _spriteRenderer.sprite != null)
                                        {
                                                sprite = _spriteRenderer.sprite;
                                        }
                                        else
                                        {
                                                sprite = param.spriteVar;
                                        }

                                        var rect = sprite.GetUVs();
                                        _properties.SetVector(param.paramName, new Vector4(rect.x, rect.y, rect.width, rect.height));
                                        break;
                                case StartParameter.VariableType.Vector:
                                        _properties.SetVector(param.paramName, param.vectorVar);
                                        break;
                                case StartParameter.VariableType.Texture:
                                        _properties.SetTexture(param.paramName, param.textureVar);
                                        break;
                                case StartParameter.VariableType.Color:
                                        _properties.SetColor(param.paramName, param.colorVar);
                                        break;
                                case StartParameter.VariableType.TransformPos:
                                        _properties.SetVector(param.paramName,
                                                param.targetTransform
                                                        ? param.targetTransform.position
                                                        : transform.position);
                                        break;
                                case StartParameter.VariableType.TransformRot:
                                        _properties.SetVector(param.paramName,
                                                param.targetTransform ?
                                                        param.targetTransform.rotation.eulerAngles
                                                        : transform.rotation.eulerAngles);
                                        break;
                                case StartParameter.VariableType.TransformScale:
                                        _properties.SetVector(param.paramName,
                                                param.targetTransform ?
                                                        param.targetTransform.localScale
                                                        : transform.localScale);
                                        break;
                                case StartParameter.VariableType.TextureArray:
                                        
                                        _properties.SetTexture(param.paramName,param.textureArrayVar[UnityEngine.Random.Range(0,param.textureArrayVar.Length)]);
                                break;
                                case StartParameter.VariableType.SpriteArray:

                                        var spriteRect = param.spriteArrayVar[UnityEngine.Random.Range(0,param.spriteArrayVar.Length)].GetUVs(); 
                                        _properties.SetVector(SpriteRect,
                                                new Vector4(spriteRect.x, spriteRect.y, spriteRect.width, spriteRect.height));
                                        _properties.SetTexture(param.paramName,param.spriteArrayVar[0].texture);
                                        break;
                        }
                        
                        _renderer.SetPropertyBlock(_properties);
                }
        }


        void LateUpdate()
        {
                // With nothing to update, the component turns itself off after this call; start
                // values already in the block stay on the renderer.
                if(updateparameters.Length == 0) enabled = false;
                // Runs in LateUpdate so transforms moved during this frame's Update calls are read
                // at their final positions.
                if(!uiMask && _renderer != null && updateparameters.Length > 0){
                        // The block is read back each frame so start values and properties set by
                        // other code survive the SetPropertyBlock below.
                        _renderer.GetPropertyBlock(_properties);
                        foreach (var param in updateparameters)
                        {
                                // Each name is optional; an empty string skips that write.
                                if(param.floatParamName != "")_properties.SetFloat(param.floatParamName, param.floatValue);

                                if (param.positionParamName != "")
                                {
                                        // Falls back to this object's transform when the entry's
                                        // transform is unset or destroyed.
                                        _properties.SetVector(param.positionParamName, param.transform ? param.transform.position : transform.position);
                                }

                                if (param.rotationParamName != "")
                                {
                                        _properties.SetVector(param.rotationParamName, param.transform ? param.transform.rotation.eulerAngles : transform.rotation.eulerAngles);
                                }
                                if (param.scaleParamName != "")
                                {
                                        _properties.SetVector(param.scaleParamName, param.transform? param.transform.localScale : transform.localScale);
                                }
                                if (param.lossyScaleParamName != "")
                                {
                                        // Lossy scale is the world-space scale including parents,
                                        // unlike the local scale written above.
                                        _properties.SetVector(param.lossyScaleParamName, param.transform ? param.transform.lossyScale : transform.lossyScale);
                                }
                                // UVs are read live, so a changed sprite reaches the shader that
                                // same frame; x and y are negated here, unlike the start-time
                                // SpriteUVs packing.
                                if (_isSpriteRenderer && param.UVs && _spriteRenderer.sprite != null)
                                {
                                        var rect = _spriteRenderer.sprite.GetUVs();
                                        _properties.SetVector(param.uvParam, new Vector4(-rect.x, -rect.y, rect.width, rect.height));
                                }
                        }
                        // One SetPropertyBlock after all entries, so every entry's writes land
                        // together.
                        _renderer.SetPropertyBlock(_properties);
                }

                
        }
}
