/*
 * A coin pickup that adds its value to the game's coin total and can be pulled toward the King.
 * Awake works out when the pull may start, and its radius and speed, which are doubled when the
 * MegaMagnet perk is acquired, and stores them in one chase config. Update hands that config to
 * ItemsChasePlayerJobManager while the King is within the radius, and takes it back when he
 * leaves. Pick and OnDestroy also remove it. The collision and trigger callbacks record the
 * touching collider and call PickItem, whose check goes through CheckIfPickable.
 */
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using Handler = DG.Tweening.TweenCallback<float>;

public class CoinItem : PickableItem
{
    [Min(1)]
    public int value;
    [SerializeField] private bool afterDelay;
    [SerializeField] private float magnetMinDistance;
    [SerializeField] private float magnetSpeed;
    [SerializeField] private bool forceMagnet;
    private Rigidbody2D _rigidbody2D;
    private float _startMoveTime;
    private bool _move;
    private float _speedLerp;
    private float _minDistance;
    private ItemsChasePlayerConfig _chaseJobConfig;

    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
        // With forceMagnet the pull may start at once (time 0). Otherwise it waits for the global
        // coin magnet delay after spawning.
        _startMoveTime = forceMagnet ? 0 : Time.time + KingVariables._characterMagnetItems.MagnetCoinsDelay;
        if (afterDelay) StartCoroutine(AfterDelay());
        // For example, a magnetMinDistance of 3 becomes 6 with MegaMagnet. The same radius goes
        // into the chase config below.
        _minDistance = KingPerks.Perks[KingPerks.PerkId.MegaMagnet].Acquired ?
            magnetMinDistance * 2 : magnetMinDistance;
        _chaseJobConfig = new ItemsChasePlayerConfig
        {
            rigidbody = _rigidbody2D,
            speed = KingPerks.Perks[KingPerks.PerkId.MegaMagnet].Acquired ? 
                magnetSpeed * 2 : magnetSpeed,
            distance = _minDistance
        };
    }

    private void Update()
    {
        // forceMagnet skips both the pickable flag and the global MagnetCoins switch. The time and
        // distance checks still apply.
        if (!_move && (forceMagnet || pickable) 
                   && (forceMagnet || KingVariables._characterMagnetItems.MagnetCoins) 
                   && Time.time >= _startMoveTime && CheckDistance())
        {
            _move = true;
            // The body is made kinematic and stopped, so gravity and leftover velocity do not act
            // while the job manager moves it.
            _rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
            _rigidbody2D.velocity = Vector2.zero;
            _rigidbody2D.angularVelocity = 0;
            ItemsChasePlayerJobManager.AddItem(_chaseJobConfig);
        }
        else if (_move && !CheckDistance())
        {
            _move = false;
            // The body goes back to dynamic physics once the King is out of range.
            _rigidbody2D.bodyType = RigidbodyType2D.Dynamic;
            _speedLerp = 0;
            ItemsChasePlayerJobManager.RemoveItem(_chaseJobConfig);
        }
    }

    protected virtual bool CheckDistance()
    {
        // The test is strictly less than, so a King exactly at the radius does not trigger or keep
        // the pull.
        return Vector2.Distance(transform.position, KingVariables._theKing.transform.position) < _minDistance;
    }

    private System.Collections.IEnumerator AfterDelay()
    {
        yield return new WaitForSeconds(0.5f);
        
        // With afterDelay the coin becomes pickable 0.5 seconds after Awake.
        pickable = true;
    }
    
    protected override bool CheckIfPickable()
    {
        // Only contact with the King's box collider counts, and only while the game manager allows
        // coin pickup.
        return _pickingCollider == KingVariables._boxCollider2D && GameManager.Instance.canPickCoins;
    }

    protected override void Pick()
    {
        GameManager.Instance.currentCoins += value;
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
    private void OnDestroy()
    {
        ItemsChasePlayerJobManager.RemoveItem(_chaseJobConfig);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Staying inside the same trigger does not call PickItem again each physics step. A
        // different collider does.
        if (other == _pickingCollider) return;
        _pickingCollider = other;
        PickItem();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, magnetMinDistance);
        // Both the normal radius and the MegaMagnet radius are drawn, because the gizmo does not
        // check the perk.
        Gizmos.DrawWireSphere(transform.position, magnetMinDistance * 2);
    }
}
