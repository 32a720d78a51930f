/*
 * Once at start, picks a random float between the slider's two ends (0 to 100) and sets it as
 * paramName on the sprite's material.
 */
using NaughtyAttributes;
using UnityEngine;

public class scrMaterialRandomSeed : MonoBehaviour
{
    [SerializeField, MinMaxSlider(0, 100)] private Vector2 randomSeed;
    [SerializeField] private string paramName;
    
    // Start is called before the first frame update
    void Start()
    {
        var seed = Random.Range(randomSeed.x, randomSeed.y);
        var parent = GetComponent<SpriteRenderer>();
        parent.material.SetFloat(paramName, seed);
    }

    
}
