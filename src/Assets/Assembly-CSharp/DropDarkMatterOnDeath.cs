/*
 * Turns this object's death into a burst of dark matter pebbles that together carry an experience
 * total. The Health death event starts a coroutine on the LevelManager instance, so the drop is
 * not tied to this object's own lifetime. The coroutine stops early if this component is disabled,
 * if _characterSoul.HasSoul is false, or if the player is at level 20 or higher. Otherwise it
 * works out the experience, splits it evenly over a random pebble count, and spawns one pebble per
 * frame.
 */
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;

public class DropDarkMatterOnDeath : MonoBehaviour
{
    [SerializeField] [MinMaxSlider(0f, 20f)]
    Vector2 pebblesAmountRange;
    
    [SerializeField]
    int expAmount;
    [SerializeField]
    DarkMatterPebbleItem darkMatterPrefab;
    [SerializeField]
    Transform spawnPoint;
    float easyModeMultiplier = 1.2f;
    
    public Health _health;
    public bool isSlime;

    public bool bom = false;
    

    void Awake()
    {
        if (_health == null)
        {
            _health = GetComponent<Health>();
        }
    }
    
    void Start()
    {
        _health.OnDeath += Drop;
    }

    void Drop()
    {
        LevelManager.Instance.StartCoroutine(DropCoroutine());
    }
    
    IEnumerator DropCoroutine()
    {
        if (!enabled)
        {
            yield break;
        }
        
        if (!KingVariables._characterSoul.HasSoul || GameManager.Instance.currentPlayerLevel >= 20)
        {
            yield break;
        }
        
        Vector3 spawn = spawnPoint == null ? transform.position : spawnPoint.position;

        // The cast truncates the random float, so a range of 2..5 mostly yields 2, 3 or 4.
        var pebblesAmount = (int)Random.Range(pebblesAmountRange.x, pebblesAmountRange.y);

        if (_health != null)
        {
            if (bom == false)
            {
                // Unless bom is set, the inspector value is replaced by maximum health, halved
                // with integer division for slimes: 41 max health gives 41, or 20 for a slime.
                expAmount = isSlime ? _health.MaximumHealth / 2 : _health.MaximumHealth;   
            }

            if (GameManager.Instance._difficulty == Difficulty.Easy)
            {
                // On Easy the total is scaled and truncated: 20 becomes (int)(20 * 1.2) = 24.
                expAmount = (int)(expAmount * easyModeMultiplier);
            }
        }
        else
        {
            Debug.Log(name + " DONT HAVE HEALTH HERE!");
        }
        
        // Integer division drops the remainder: 25 experience over 4 pebbles gives 6 each, 24 in
        // total.
        int expPerPebble = expAmount / pebblesAmount;
        for (int i = 0; i < pebblesAmount; i++)
        {
            // Waits one frame before each spawn, so the pebbles appear over consecutive frames.
            yield return null;
            DarkMatterPebbleItem pebble = Instantiate(darkMatterPrefab, spawn, Quaternion.identity);
            pebble.value = expPerPebble;
        }
    }
}
