/*
 * A dark matter pickup that first drifts outward, then homes in on the King, and levels the player
 * up when enough is collected. Awake destroys it at player level 20 or more, and otherwise builds
 * a chase config. FixedUpdate moves it appearDistance in a random direction set in Start, then
 * registers that config with ItemsChasePlayerJobManager and keeps raising its speed. Update
 * shortens the particle trails as it nears the King. Pick adds its value and turns any excess over
 * the requirement into a level, an ability point and a new requirement, then saves the four dark
 * matter values.
 */
using System;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using UnityEngine;

public class DarkMatterPebbleItem : PickableItem
{
    /// <summary>
    /// Each entry is the original trail lifetime of trailsSystems at the same index, captured in
    /// Awake.
    /// </summary>
    private float[] trailsLifeTimes;
    
    [SerializeField] private float appearDistance = 3;
    [SerializeField] private float appearTravelTime = 0.5f;
    [SerializeField] private float waitTime = 1.0f;
    [SerializeField] private float travelSpeed = 2;
    [SerializeField] private float rotationSpeed = 40;

    [SerializeField] public int value;
    
    [SerializeField] private ParticleSystem[] trailsSystems = Array.Empty<ParticleSystem>();
    [SerializeField] private Rigidbody2D rigidbody2d;
    private Transform _target;
    private bool _rotate;
    private bool _moving;
    private bool _pick;
    private float _appearSpeed;
    private ItemsChasePlayerConfig _chaseJobConfig;

    private Vector3 _initialTravelPos;

    private void Awake()
    {
        // Level 20 is the cap that Pick clamps to, so no pebbles appear from then on.
        if (GameManager.Instance.currentPlayerLevel >= 20)
        {
            Destroy(gameObject);
            return;
        }
        // For example, 3 units over 0.5 seconds gives 6 units per second.
        _appearSpeed = appearDistance / appearTravelTime;
        trailsLifeTimes = trailsSystems.Select(s => s.trails.lifetime.constantMax).ToArray();
        _chaseJobConfig = new ItemsChasePlayerConfig
        {
            rigidbody = rigidbody2d,
            speed = travelSpeed,
            distance = float.MaxValue
        };
    }

    protected override void Start()
    {
        base.Start();
        rigidbody2d.rotation = UnityEngine.Random.Range(0, 360f);
        // The point lies appearDistance along the random rotation. A rotation of 90 with distance
        // 3 gives a point 3 units straight up.
        _initialTravelPos = rigidbody2d.position + (Vector2)(Quaternion.AngleAxis(rigidbody2d.rotation, Vector3.forward) * Vector2.right) * appearDistance;
        _target = KingVariables._theKing.transform;
    }

    private void Update()
    {
        var currentDistanceToDestination = Vector3.Distance(transform.position, _target.position);
        // Beyond 10 units the trails keep whatever lifetime they already have.
        if (currentDistanceToDestination > 10) return;
        for (var i = 0; i < trailsSystems.Length; i++)
        {
            // The clamped distance is remapped from 0.4–10 onto 0 up to the original lifetime. At
            // 5.2 units, (5.2 - 0.4) / 9.6 = 0.5, so the trails get half their original lifetime.
            var newLimeTime = MMMaths.Remap(Mathf.Clamp(currentDistanceToDestination, 0, 10), 0.4f, 10,
                0, trailsLifeTimes[i]);
            var trailSystemModule = trailsSystems[i].trails;
            trailSystemModule.lifetime = new ParticleSystem.MinMaxCurve(newLimeTime);
        }
    }

    private void FixedUpdate()
    {
        if (!_moving)
        {
            rigidbody2d.position = Vector2.MoveTowards(rigidbody2d.position, _initialTravelPos, _appearSpeed * Time.deltaTime);
            // MoveTowards lands exactly on the target, so the distance reaches zero and the chase
            // starts.
            if (Mathf.Approximately(Vector2.Distance(rigidbody2d.position, _initialTravelPos), 0))
            {
                _moving = true;
                ItemsChasePlayerJobManager.AddItem(_chaseJobConfig);
            }
        }
        else
        {
            // The King's current speed is added, so travelSpeed 2 with the King moving at 5 chases
            // at 7.
            _chaseJobConfig.speed = travelSpeed + KingVariables._corgiController.Speed.magnitude;
        }
    }

    protected override bool CheckIfPickable()
    {
        // Only the King's box collider counts, and only while the game manager allows dark matter
        // pickup.
        return _pickingCollider == KingVariables._boxCollider2D 
               && GameManager.Instance.canPickDarkMatter;
    }
   
    protected override void Pick()
    {
        _pick = true;
        GameManager.Instance.currentDarkMatter += value;
        // The test is strictly greater. With 100 required, reaching exactly 100 gives no level,
        // while reaching 105 gives one level and leaves 5. At most one level is gained per pick.
        if (GameManager.Instance.currentDarkMatter > GameManager.Instance.requiredDarkMatter)
        {
            GameManager.Instance.currentDarkMatter -= GameManager.Instance.requiredDarkMatter;
            GameManager.Instance.currentPlayerLevel = Mathf.Min(20, GameManager.Instance.currentPlayerLevel + 1);
            if (GameManager.Instance.currentPlayerLevel == 20) 
                AchievementController.Achievements.achieve(AchievementConstants.Game.LevelUpTo20, true);
            GameManager.Instance.currentAbilityPoints++;

            // The total is the current level plus the saved TotalAbilityPointsPicked count, which
            // defaults to 0.
            var totalAbilityPoints = GameManager.Instance.currentPlayerLevel + ESAsync.Load("TotalAbilityPointsPicked", 0);
            AchievementController.Achievements.CheckAbilityPoints(totalAbilityPoints);
            
            // The next requirement is baseRequiredDarkMatter raised to 1 + (level + 1) /
            // decimalDivider, truncated by the int cast.
            GameManager.Instance.requiredDarkMatter = (int) Mathf.Pow(GameManager.Instance.baseRequiredDarkMatter, 1 + (GameManager.Instance.currentPlayerLevel + 1) / GameManager.Instance.decimalDivider);
            KingVariables._skillController.PlayLevelUpFeedback();
            KingVariables._healthController.FullHeal();
            GameManager.Instance.lvlUp = true;
            // The HUD animation runs only if a DarkMatterHUD exists in the scene.
            FindObjectOfType<DarkMatterHUD>()?.LevelUp(0.2f);
        }

        SaveDarkMatter();
        ItemsChasePlayerJobManager.RemoveItem(_chaseJobConfig);
    }

    /// <summary>
    /// After autoPickTime the trails fade to 0 over 0.5 seconds, then the pebble plays its
    /// feedbacks, is picked and is destroyed. This happens without any contact.
    /// </summary>
    protected override System.Collections.IEnumerator AutoPickCoroutine()
    {
        yield return new WaitForSeconds(autoPickTime);
        for (var i = 0; i < trailsSystems.Length; i++)
        {
            var trailModule = trailsSystems[i].trails;
            DOVirtual.Float(trailsLifeTimes[i], 0, 0.5f, val =>
            {
                // The fade only writes while farther than 10 units away. Closer than that, Update
                // sets the lifetime.
                if (Vector3.Distance(transform.position, _target.position) > 10)
                {
                    trailModule.lifetime = new ParticleSystem.MinMaxCurve(val);
                }
            }).SetAutoKill().SetEase(Ease.Linear);
        }
        yield return new WaitForSeconds(0.5f);
        PickFeedbacks?.PlayFeedbacks();
        Pick();
        // Destroying the pebble runs OnDestroy, which removes the chase config a second time.
        Destroy(gameObject);
    }

    private void SaveDarkMatter()
    {
        ESAsync.Save("DarkMatter.CurrentDarkMatter", GameManager.Instance.currentDarkMatter);
        ESAsync.Save("DarkMatter.RequiredDarkMatter", GameManager.Instance.requiredDarkMatter);
        ESAsync.Save("DarkMatter.CurrentAbilityPoints", GameManager.Instance.currentAbilityPoints);
        ESAsync.Save("DarkMatter.CurrentPlayerLevel", GameManager.Instance.currentPlayerLevel);
    }

    /// <summary>
    /// The config is removed here whether or not it was ever added.
    /// </summary>
    private void OnDestroy()
    {
        ItemsChasePlayerJobManager.RemoveItem(_chaseJobConfig);
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        _pickingCollider = other.collider;
        // The pending auto-pick coroutine is stopped so it cannot call Pick as well. This happens
        // even when this contact fails CheckIfPickable.
        StopAllCoroutines();
        PickItem();
    }
}
