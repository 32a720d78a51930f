/*
 * Handles a falling worm egg thrown during the worm boss fight. The _move flag is set in Start and
 * cleared on the first handled hit, so each egg reacts once. A hit from a player arrow or attack
 * counts the splatter, plays death feedback, may drop pickups and destroys the egg. Landing on a
 * platform hides the egg, and after a delay spawns a worm, or an explosion in Mythic. A timer
 * started in Awake destroys the egg after destroyAfterTime in every case, which also cancels a
 * worm spawn that has not happened yet.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

public class WormBossEgg : MonoBehaviour
{
    /// <summary>
    /// Each key is a health fraction threshold, and its value is the lerp factor for the drop
    /// amount, so lower king health gives more items.
    /// </summary>
    private static readonly Dictionary<float, float> DropRanges = new()
    {
        { 0.00F, 0.75F },
        { 0.25F, 0.50F },
        { 0.50F, 0.25F },
        { 0.75F, 0.10F }
    };

    [SerializeField] private GameObject itemPrefab;
    [SerializeField][Range(0, 100)] private float dropChancePercent;
    [SerializeField][MinMaxSlider(0, 100)] private Vector2 dropAmountRange;

    [SerializeField] private float waitTimeBeforeInstantiateWorm;
    [SerializeField] private WormEnemy wormEnemyPrefab;
    [SerializeField] private bool GoToBossPath = true;
    [SerializeField] private GameObject wormExplosionPrefabBossRush;
    [SerializeField] private Transform wormInstantiatePoint;
    [SerializeField] private Transform wormInstantiatePointBossRush;

    [SerializeField] private MMFeedbacks onDeathFeedbacks;
    [SerializeField] private MMFeedbacks onGroundedFeedbacks;
    [SerializeField] private float destroyAfterTime;
    [SerializeField] private SpriteRenderer _sprite; 
    private MonoBehaviour[] _allBehaviours;
    private bool _move;

    public Vector3 LeftWormPathMaxPoint { get; set; }
    public Vector3 RightWormPathMaxPoint { get; set; }

    private void Awake()
    {
        _allBehaviours = GetComponents<MonoBehaviour>();
        // Started in Awake, so the lifetime runs from creation, even before the first hit.
        StartCoroutine(nameof(DestroyAfterTime));
    }

    private void Start()
    {
        _move = true;
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        OnHit(other.gameObject);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        OnHit(other.gameObject);
    }

    private IEnumerator DestroyAfterTime()
    {
        yield return new WaitForSeconds(destroyAfterTime);

        onGroundedFeedbacks?.PlayFeedbacks();
        Destroy(gameObject);
    }

    private void OnHit(GameObject otherGameObject)
    {
        // Hits before Start or after the first handled hit are ignored, so a double contact cannot
        // drop twice.
        if(!_move) return;

        // Converts the layer index into a bit mask so it can be tested against LayerMask.GetMask;
        // layer 8 becomes 256.
        int objectLayerIndex = 1 << otherGameObject.layer;
        
        //destroy if collides with arrow
        if ((objectLayerIndex & LayerMask.GetMask("PlayerProjectiles")) != 0 && otherGameObject.CompareTag("LightArrow"))
        {

            GameManager.Instance.achievements.splatteredEgg();
            Debug.Log("Huevo " + GameManager.Instance.achievements.eggsSplattered.ToString());

           onDeathFeedbacks?.PlayFeedbacks();
            Drop();
            Destroy(gameObject);
            _move = false;
            foreach (MonoBehaviour script in _allBehaviours) script.enabled = false;
        }
        
        else if ((objectLayerIndex & LayerMask.GetMask("Attack")) != 0)
        {
            GameManager.Instance.achievements.splatteredEgg();
            Debug.Log("Huevo " + GameManager.Instance.achievements.eggsSplattered.ToString());
            onDeathFeedbacks?.PlayFeedbacks();
            Drop();
            Destroy(gameObject);
            _move = false;
            foreach (MonoBehaviour script in _allBehaviours) script.enabled = false;
        }

        
        else if ((objectLayerIndex & LayerMask.GetMask("Platforms", "OneWayPlatforms")) != 0)
        {
            if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) StartCoroutine(InstantiateWormExplosion());
            else StartCoroutine(InstantiateWorm());
            
            onGroundedFeedbacks?.PlayFeedbacks();
            _move = false;
            // Disabling the components does not stop the coroutine just started; it is stopped
            // when the egg is destroyed.
            foreach (MonoBehaviour script in _allBehaviours) script.enabled = false;
        }
    }

    private IEnumerator InstantiateWorm()
    {
        _sprite.enabled = false;

        yield return new WaitForSeconds(waitTimeBeforeInstantiateWorm);

        WormEnemy wormEnemy = Instantiate(wormEnemyPrefab, wormInstantiatePoint.position, Quaternion.identity);

        if (GoToBossPath)
        {
            // Converts the world path bounds to the worm's local x and multiplies by its x scale;
            // the prefab's MMPath needs at least two elements.
            var xLeftPosition = wormEnemy.transform.InverseTransformPoint(LeftWormPathMaxPoint).x * wormEnemy.transform.localScale.x;
            var xRightPosition = wormEnemy.transform.InverseTransformPoint(RightWormPathMaxPoint).x * wormEnemy.transform.localScale.x;

            MMPath mmPath = wormEnemy.GetComponent<MMPath>();
            mmPath.PathElements[0].PathElementPosition.x = xLeftPosition;
            mmPath.PathElements[1].PathElementPosition.x = xRightPosition;
        }

        // Waits one frame before removing the egg.
        yield return null;

        Destroy(gameObject);
    }
    private IEnumerator InstantiateWormExplosion()
    {
        _sprite.enabled = false;

        yield return new WaitForSeconds(waitTimeBeforeInstantiateWorm);

       
        Instantiate(wormExplosionPrefabBossRush, wormInstantiatePointBossRush.position, Quaternion.identity);
        yield return null;

        Destroy(gameObject);
    }

    private void Drop()
    {
        if(GameManager.Instance.BossDifficulty == BossDifficulty.Mythic) return;
        // For example, with dropChancePercent 30, a roll of 45 drops nothing.
        if(Random.value * 100 > dropChancePercent) return;

        var currentHealPercent = (float)KingVariables._health.CurrentHealth / KingVariables._health.MaximumHealth;
        // Takes the value of the largest key strictly below the health fraction: at 60% health,
        // key 0.5 gives 0.25; at 0 health, no key matches and FirstOrDefault gives 0.
        var rangeValue = DropRanges
            .Where(pair => pair.Key < currentHealPercent)
            .OrderByDescending(pair => pair.Key)
            .Select(pair => pair.Value)
            .FirstOrDefault();

        // With a range of 4–12 and factor 0.25, Lerp gives 6 items; the cast truncates fractions.
        var numberOfItems = (int)Mathf.Lerp(dropAmountRange.x, dropAmountRange.y, rangeValue);

        for (int i = 0; i < numberOfItems; i++)
        {
            var item = Instantiate(itemPrefab, transform.position, Quaternion.identity);
            if (item.TryGetComponent<Rigidbody2D>(out var rigidbody))
            {
                // Even and odd items use opposite angle ranges from up, so the drops spread to
                // both sides.
                var angle = i % 2 == 0
                    ? Vector2.up.Rotate(Random.Range(0f, 60f))
                    : Vector2.up.Rotate(Random.Range(-60f, 0f));
                rigidbody.AddForce(angle.normalized * Random.Range(10f, 15f), ForceMode2D.Impulse);
            }
        }
    }
}
