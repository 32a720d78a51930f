/*
 * A tree holds child healing shards as frozen, non-pickable decorations and releases some of them
 * when something carrying DamageOnTouch touches it. Awake gathers the child shards into a pool
 * list, and Start freezes each one. Each hit takes up to shardsPerHit random shards out of the
 * pool and starts one coroutine per shard. The coroutine frees the shard and pushes it away from
 * the King. After regenerateTime it spawns a fresh prefab at the old spot and puts that back in
 * the pool. Shards that have been released are absent from the pool, so a later hit cannot drop
 * the same shard twice.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

public class BloodTree : MonoBehaviour
{
    private static readonly int Status = Animator.StringToHash("status");

    [SerializeField, MinAttribute(0)] private int shardsPerHit;
    
    [SerializeField, MinAttribute(0)] private float regenerateTime;

    [SerializeField] private HealingShardItem healingShardItemPrefab;

    private List<HealingShardItem> _healingShardsItems;

    private void Awake()
    {
        // Runs in Awake so the pool exists before Start iterates it; GetComponentsInChildren skips
        // inactive children by default.
        _healingShardsItems = GetComponentsInChildren<HealingShardItem>().ToList();
    }

    private void Start()
    {
        foreach (HealingShardItem healingShardsItem in _healingShardsItems)
        {
            healingShardsItem.IsPickable = false;
            
            if (healingShardsItem.TryGetComponent(out Animator healingShardAnimator))
            {
                healingShardAnimator.SetInteger(Status, 1);
            }

            if (healingShardsItem.TryGetComponent(out Rigidbody2D rb2d))
            {
                rb2d.isKinematic = true;
            }
        }
    }

    /// <summary>
    /// Collisions and triggers both route to Hit, so the tree reacts whether the attacker's
    /// collider is a trigger or solid.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D other)
    {
        Hit(other.gameObject);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        Hit(other.gameObject);
    }

    private void Hit(GameObject instigator)
    {
        if (instigator.TryGetComponent(out DamageOnTouch _))
        {
            Drop();
        }
    }

    private void Drop()
    {
        // Stops early when the pool runs out, e.g. shardsPerHit 3 with 2 shards left drops 2;
        // shardsPerHit 0 drops nothing.
        for (int i = 0; i < shardsPerHit && _healingShardsItems.Any(); i++)
        {
            int randomShardIdx = Random.Range(0, _healingShardsItems.Count);
            HealingShardItem currentDroppedHealingShard = _healingShardsItems[randomShardIdx];
            // Removed before the coroutine starts, so hits during regeneration cannot pick this
            // shard again.
            _healingShardsItems.RemoveAt(randomShardIdx);
            
            StartCoroutine(DropShard(currentDroppedHealingShard));
        }
    }

    private IEnumerator DropShard(HealingShardItem healingShard)
    {
        // Parent and position are captured before physics moves the shard, so the replacement
        // spawns where the original hung.
        Transform initParent = healingShard.transform.parent;
        Vector3 initPosition = healingShard.transform.position;
        
        healingShard.IsPickable = true;
        if (healingShard.TryGetComponent(out Animator healingShardAnimator))
        {
            healingShardAnimator.SetInteger(Status, 0);
        }
        
        if (healingShard.TryGetComponent(out Rigidbody2D _rb2d))
        {
            _rb2d.isKinematic = false;

            // The push points from the King toward the shard with an impulse of 5 to 10; if both
            // positions coincide, normalized yields zero and there is no push.
            Vector2 randomDirection = _rb2d.transform.position - KingVariables._theKing.transform.position;
            
            _rb2d.AddForce(randomDirection.normalized * Random.Range(5f, 10f), ForceMode2D.Impulse);
        }

        // The dropped shard itself is left in the world; a new instance replaces it in the tree.
        yield return new WaitForSeconds(regenerateTime);

        healingShard = Instantiate(healingShardItemPrefab, initPosition, Quaternion.identity, initParent);
        healingShard.IsPickable = false;

        if (healingShard.TryGetComponent(out healingShardAnimator))
        {
            // Status 3 is held for one frame via yield null so the animator sees it before
            // switching to 2.
            healingShardAnimator.SetInteger(Status, 3);
            yield return null;
            healingShardAnimator.SetInteger(Status, 2);
        }

        if (healingShard.TryGetComponent(out _rb2d))
        {
            // Motion is cleared and the body made kinematic so the new shard hangs in place like
            // those frozen in Start.
            _rb2d.velocity = Vector2.zero;
            _rb2d.angularVelocity = 0;
            _rb2d.isKinematic = true;
        }

        // Only now can later hits drop this replacement.
        _healingShardsItems.Add(healingShard);
    }
}
