/*
 * Healing shard pickup that flies toward the king and gives healing resource when picked. It hands
 * its rigidbody to ItemsChasePlayerJobManager once the magnet delay has passed, the king is within
 * range and the king's healing is not full. Start reads that delay, the perk-adjusted range and
 * speed, and builds the one config object that is both added to and removed from the manager.
 * Update switches the shard between a free dynamic body and a kinematic body whose position the
 * manager writes.
 */
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class HealingShardItem : PickableItem
{
    private Rigidbody2D _rigidbody2D;
    [SerializeField] private int healingResourceAmount;
    [SerializeField] private float magnetMinDistance;
    [SerializeField] private float magnetSpeed;
    [SerializeField] private bool forceMagnet;
    private CharacterHealing _characterHealing;

    private float _startMoveTime;

    private bool _move;

    private float _speedLerp;

    private float _minDistance;
    
    public bool IsPickable { get; set; } = true;

    public int HealingResourceAmount
    {
        get => healingResourceAmount;
        set => healingResourceAmount = value;
    }

    private ItemsChasePlayerConfig _chaseJobConfig;

    protected override void Start()
    {
        base.Start();
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _characterHealing = KingVariables._characterHealing;
        _startMoveTime = Time.time + KingVariables._characterMagnetItems.MagnetHealingBloodDelay;
        // The MegaMagnet perk doubles both the pull radius and the speed given to the manager: a
        // magnetMinDistance of 3 becomes 6. The perk is read only here, so acquiring it later
        // affects only shards that start afterwards.
        _minDistance = KingPerks.Perks[KingPerks.PerkId.MegaMagnet].Acquired ? magnetMinDistance * 2 : magnetMinDistance;
        _chaseJobConfig = new ItemsChasePlayerConfig
        {
            rigidbody = _rigidbody2D,
            speed = KingPerks.Perks[KingPerks.PerkId.MegaMagnet].Acquired ? magnetSpeed * 2 : magnetSpeed,
            distance = _minDistance
        };
    }

    private void Update()
    {
        if(_move == false && pickable)
        {
            if (forceMagnet || KingVariables._characterMagnetItems.MagnetHealingBlood)
            {
                if (Time.time >= _startMoveTime && _characterHealing.IsFull == false && CheckDistance())
                {
                    _move = true;

                    // The body is made kinematic with zeroed velocities so gravity and leftover
                    // motion don't act against the positions the manager writes each physics step.
                    _rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
                    _rigidbody2D.velocity = Vector2.zero;
                    _rigidbody2D.angularVelocity = 0;

                    ItemsChasePlayerJobManager.AddItem(_chaseJobConfig);
                    return;
                }
            }
        }

        if(_move)
        {
            // Chasing stops when healing fills or the king moves out of range, which restores
            // normal physics and unregisters the shard.
            if (_characterHealing.IsFull || CheckDistance() == false)
            {
                _move = false;
                _rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
                _speedLerp = 0;
                ItemsChasePlayerJobManager.RemoveItem(_chaseJobConfig);
            }
        }
    }

    protected override bool CheckIfPickable() => 
        _pickingCollider == KingVariables._boxCollider2D && //Fica uma maçaneta paranoica, mas é pra não dar conflito com as outras colisões do Rei
        IsPickable && 
        healingResourceAmount > 0 &&
        _characterHealing &&
        _characterHealing.CanPickShards && 
        !_characterHealing.IsFull;

    protected virtual bool CheckDistance()
    {
        // The test is strictly less than the perk-adjusted radius, so a king exactly at the radius
        // counts as out of range.
        return Vector2.Distance(transform.position, KingVariables._theKing.transform.position) < _minDistance;
    }

    protected override void Pick()
    {
        _characterHealing.CurrentHealingResource += healingResourceAmount;
        // Unregistering here stops the manager from writing positions to a shard that has been
        // picked.
        ItemsChasePlayerJobManager.RemoveItem(_chaseJobConfig);
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        _pickingCollider = other.collider;
        PickItem();
    }
    
    private void OnCollisionStay2D(Collision2D other)
    {
        _pickingCollider = other.collider;
        PickItem();
    }
    
    private void OnTriggerStay2D(Collider2D other)
    {
        // A trigger stay for a collider that is already recorded is ignored, while the collision
        // handlers try to pick on every call.
        if(other == _pickingCollider)
            return;
        
        _pickingCollider = other;
        PickItem();
    }

    private void OnDestroy()
    {
        ItemsChasePlayerJobManager.RemoveItem(_chaseJobConfig);
    }
    
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, magnetMinDistance);
        Gizmos.DrawWireSphere(transform.position, magnetMinDistance * 2);
    }
}
