/*
 * Drives shader parameters on this GameObject's renderer from all scrMaterialSetParametersData
 * components beside it. OnEnable applies each start value once, then starts a sprite-sheet
 * coroutine for each entry that has sprites, except on sprite shape renderers. LateUpdate
 * refreshes the transform-based and UV entries. Every path reads the renderer's current block
 * before writing, so start values, the animation frame and per-frame values live together in one
 * MaterialPropertyBlock.
 */
using System;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.U2D;

[ExecuteAlways]
public class scrMaterialSetParametersMaster : MonoBehaviour
{
    private scrMaterialSetParametersData[] data;

    private MaterialPropertyBlock properties;
    private Renderer _renderer;

    private SpriteRenderer _spriteRenderer;
    private bool _isSpriteRenderer;

    /// <summary>
    /// Adds an empty data component; data is gathered only in OnEnable, so the new component is
    /// picked up on the next enable.
    /// </summary>
    [Button("\nAdd Property\n")]
    private void AddProperty()
    {
        this.gameObject.AddComponent<scrMaterialSetParametersData>();
    }
    
    private void OnEnable()
    {
        // Without a Renderer the component turns itself off, so LateUpdate never runs.
        if (!TryGetComponent(out _renderer))
        {
            enabled = false;
            return;
        }

        if (_renderer is SpriteRenderer sr)
        {
            _spriteRenderer = sr;
            _isSpriteRenderer = true;
        }
        
        data = GetComponents<scrMaterialSetParametersData>();
        properties = new MaterialPropertyBlock();

        _renderer.GetPropertyBlock(properties);
        
        foreach (var param in data)
        {
            switch (param.type)
            {
                case scrMaterialSetParametersData.VariableType.Float:
                    var randomSeed = UnityEngine.Random.Range(param.randomSeed.x, param.randomSeed.y);
                    properties.SetFloat(param.paramName, randomSeed);
                    break;
                case scrMaterialSetParametersData.VariableType.Int:
                    var randomSeedInt = UnityEngine.Random.Range(param.intVar.x, param.intVar.y);
                    properties.SetInt(param.paramName, randomSeedInt);
                    break;
                case scrMaterialSetParametersData.VariableType.SpriteUVs:
                    if (_isSpriteRenderer)
                    {
                        var uvs = _spriteRenderer.sprite.GetUVs();
                        // Offsets are negated here, matching LateUpdate's UVs path but not the
                        // animation frames.
                        properties.SetVector(param.paramName, new Vector4(-uvs.x, -uvs.y, uvs.width, uvs.height));
                    }

                    break;
                case scrMaterialSetParametersData.VariableType.Vector:
                    properties.SetVector(param.paramName, param.vectorVar);
                    break;
                case scrMaterialSetParametersData.VariableType.Texture:
                    properties.SetTexture(param.paramName, param.textureVar);
                    break;
                case scrMaterialSetParametersData.VariableType.Color:
                    properties.SetColor(param.paramName, param.colorVar);
                    break;
            }
            _renderer.SetPropertyBlock(properties);
        }
        
        // Sprite shape renderers get start values but no sprite animation.
        if (_renderer is SpriteShapeRenderer)
        {
            return;
        }

        foreach (var param in data)
        {
            if (param.spritesVar.Length !=0 )
            {
                // AnimCo keeps only the most recently started coroutine when several entries
                // animate.
                AnimCo = StartCoroutine(AnimatedTex(param.spritesVar, param.fps, param.paramName, param.randomSeed));
            }
        }
    }


    /// <summary>
    /// Works only on constant frame rate 
    /// </summary>
    /// <returns></returns>
    private IEnumerator AnimatedTex(Sprite[] sprites, float fps, string paramName,  Vector2 randomSeed)
    {
        // At 12 fps this waits about 0.083 s per frame; an fps of 0 divides to infinity, so the
        // first frame is never replaced.
        YieldInstruction waitFps = new WaitForSeconds(1 / fps);
        // The animation pauses while the renderer's bounds are off the main camera and resumes
        // when they come into view.
        CustomYieldInstruction waitForVisible = new WaitUntil(() => MainCameraUtilities.VisibleOnMainCamera(_renderer.bounds));

        // The float range is truncated and clamped to a valid frame: with 4 sprites and a range of
        // (0, 200), the start frame is almost always 3.
        int randomStartFrame = Mathf.Clamp((int)UnityEngine.Random.Range(randomSeed.x, randomSeed.y), 0, sprites.Length - 1);

        var index = randomStartFrame;
        // With a single sprite the loop writes that frame once and ends; otherwise it cycles,
        // wrapping from the last frame back to 0.
        do
        {
            _renderer.GetPropertyBlock(properties);
            var uvs = sprites[index].GetUVs();
            properties.SetVector(paramName, new Vector4(uvs.x, uvs.y, uvs.width, uvs.height));
            _renderer.SetPropertyBlock(properties);

            yield return waitFps;
            yield return waitForVisible;
            if (++index == sprites.Length)
                index = 0;
        } while (sprites.Length != 1);

        StopCoroutine(AnimCo);
            
    }

    Coroutine AnimCo;

    /// <summary>
    /// Only the transform fields and UVs are refreshed here; paramName values stay as set at enable
    /// time or by the animation.
    /// </summary>
    private void LateUpdate()
    {
        if (data.Length != 0)
        {
            _renderer.GetPropertyBlock(properties);
            foreach (var param in data)
            {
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
                if (_isSpriteRenderer)
                {
                    if (param.UVs)
                    {
                        var uvs = _spriteRenderer.sprite.GetUVs();
                        properties.SetVector(param.uvParam, new Vector4(-uvs.x, -uvs.y, uvs.width, uvs.height));
                    }
                }
            }
            _renderer.SetPropertyBlock(properties);
        }
    }
}
