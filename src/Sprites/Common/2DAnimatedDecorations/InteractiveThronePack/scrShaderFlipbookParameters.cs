/*
 * Plays a shader flipbook at random intervals by driving the _TimeVar value in this sprite's
 * property block. Start runs as a coroutine. It works out the length of one cycle from the
 * material, then loops forever: reset _TimeVar to 0, wait a random delay, then set trigger for one
 * cycle. While trigger is set, Update adds the frame time to _TimeVar.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;



public class scrShaderFlipbookParameters : MonoBehaviour
{
    [MinMaxSlider(-200,200)][SerializeField]private Vector2 randomDelay;
    MaterialPropertyBlock properties;
    SpriteRenderer spriteRenderer;
    private float timeCycle;
    private bool trigger;
    
    IEnumerator Start()
    {
        properties = new MaterialPropertyBlock();
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.GetPropertyBlock(properties);
        
        // A cycle lasts frame count divided by frames per second; for example, 4 columns by 4 rows
        // at 8 fps gives 16 / 8 = 2 seconds. The float cast stops the division from truncating.
        timeCycle = ((float)spriteRenderer.sharedMaterial.GetInt("_Cols") * spriteRenderer.sharedMaterial.GetInt("_Rows"))/spriteRenderer.sharedMaterial.GetInt("_AnimFPS");
        
        while (true)
        {
            // The reset happens while trigger is false, so Update can't add to _TimeVar before the
            // next cycle begins from zero.
            properties.SetFloat("_TimeVar", 0);
            spriteRenderer.SetPropertyBlock(properties);
            trigger = false;
            yield return new WaitForSeconds(UnityEngine.Random.Range(randomDelay.x,randomDelay.y));
            trigger = true;
            yield return new WaitForSeconds(timeCycle);
        }
    }

    void Update()
    {
        if (trigger){
            

            // The value is read back from the block each frame, so the block itself holds the
            // running time between frames.
            var offset = properties.GetFloat("_TimeVar");

            offset += Time.deltaTime;

            properties.SetFloat("_TimeVar", offset);
            spriteRenderer.SetPropertyBlock(properties);
        }


    }
}
