/*
 * Drop rolls dropChancePercent and then spawns copies of itemPrefab at this object's position, one
 * per frame. The number of copies shrinks as the player's current health ratio rises. Successive
 * items get an upward impulse tilted alternately to either side. The coroutine runs on the
 * LevelManager instance, not on this component.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using NaughtyAttributes;
using Random = UnityEngine.Random;

public class DropItemMethod : MonoBehaviour
{
    static readonly Dictionary<float, float> DropRanges = new()
    {
        {0.00f, 0.75f},
        {0.25f, 0.50f},
        {0.50f, 0.25f},
        {0.75f, 0.10f},
    };
    

    [SerializeField]
    GameObject itemPrefab;
    
    [SerializeField, Range(0f, 100f)]
    float dropChancePercent;

    [SerializeField, MinMaxSlider(0f, 100f)]
    Vector2 dropAmountRange;
    
    public void Drop()
    {
        LevelManager.Instance.StartCoroutine(DropCoroutine());
    }
    
    IEnumerator DropCoroutine() 
    {
        if (Random.value * 100f > dropChancePercent)
        {
            yield break;
        }
        
        var currentHealPercent = (float)KingVariables._health.CurrentHealth / KingVariables._health.MaximumHealth;

        // Takes the value of the highest key strictly below the ratio. At 0.6 the keys 0, 0.25 and
        // 0.5 qualify, 0.5 wins, and the result is 0.25. At a ratio of exactly 0 no key qualifies,
        // and FirstOrDefault gives 0.
        var amountRangeBound = DropRanges
            .Where(pair => pair.Key < currentHealPercent)
            .OrderByDescending(pair => pair.Key)
            .Select(pair => pair.Value)
            .FirstOrDefault();
        
        // Interpolates within the inspector range and truncates: a range of 2..10 with 0.25 gives
        // 4.
        int dropAmount = (int)Mathf.Lerp(dropAmountRange.x, dropAmountRange.y, amountRangeBound);
        
        for (int i = 0; i < dropAmount; i++)
        {
            yield return null;

            if (!Instantiate(itemPrefab, transform.position, Quaternion.identity).TryGetComponent(out Rigidbody2D rb))
            {
                continue;
            }
            
            // Even indices tilt by 0 to 60 degrees and odd ones by -60 to 0, so successive items
            // spread to alternate sides.
            var direction = i % 2 == 0 ? Vector2.up.Rotate(Random.Range(0f, 60f)) : Vector2.up.Rotate(Random.Range(-60f, 0f));
            rb.AddForce(direction.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);
        }
    }
}
