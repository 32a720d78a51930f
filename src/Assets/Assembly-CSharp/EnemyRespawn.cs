/*
 * Records this enemy's death under fileKey, so that when the scene loads again the enemy starts
 * deactivated. A scene-wide flag, "EnemyRespawn." plus the scene name, makes Awake clear that
 * death record instead of applying it. Start subscribes to the death event and resets that flag.
 * Both CanRespawn methods clear the record and then either revive or heal the enemy through
 * AutoRespawn, or reactivate the object.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;

public class EnemyRespawn : MonoBehaviour
{
    [SerializeField] [ReadOnly]
    public string fileKey = string.Empty;
    
    [SerializeField]
    Health _health;
    AutoRespawn _autoRespawn;

    public string FileKey
    {
        get => fileKey;
        private set => fileKey = value;
    }

    void Awake()
    {
        // Only the first EnemyRespawn on the object stays; later copies destroy themselves before
        // reading or writing save data.
        var instances = GetComponents<EnemyRespawn>();
        if (this != instances[0])
        {
            Destroy(this);
            return;
        }
        
        if (_health is null)
        {
            _health = GetComponentInChildren<Health>(true);
        }

        _autoRespawn = GetComponentInChildren<AutoRespawn>(true);

        var sceneEnterResetParameter = ESAsync.Load("EnemyRespawn." + gameObject.scene.name, false);
        // A set scene flag clears this enemy's death record and leaves the object active; Start
        // later saves the flag as false again.
        if (sceneEnterResetParameter)
        {
            ESAsync.Save(fileKey, false);
            return;
        }
        
        // A saved true means the enemy died earlier, so it starts hidden.
        var parameter = ESAsync.Load(fileKey, false);
        if (parameter)
        {
            gameObject.SetActive(false);
        }
    }
    
    void Start()
    {
        _health.OnDeath += OnDeath;
        ESAsync.Save("EnemyRespawn." + gameObject.scene.name, false);
    }

    /// <summary>
    /// Generates a key from the scene name and the instance ID only while fileKey is empty, so an
    /// existing key is kept.
    /// </summary>
    public void Reset()
    {
        if (fileKey == string.Empty)
        {
            fileKey = $"EnemyRespawn.{gameObject.scene.name}-{GetInstanceID()}";
        }
    }

    void OnDeath()
    {
        ESAsync.Save(fileKey, true);
    }

    public void CanRespawnFromThrone()
    {
        ESAsync.Save(fileKey, false);
        // An active enemy that has an AutoRespawn is healed in place if alive, or revived if dead.
        // Otherwise the object is reactivated, which undoes the SetActive(false) from Awake.
        if (gameObject.activeSelf && _autoRespawn != null)
        {
            if (_health.IsAlive)
            {
                _autoRespawn.HealAndPositionInstant();
            }
            else
            {
                _autoRespawn.ReviveEnemiesInstant();
            }
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Follows the same steps as CanRespawnFromThrone.
    /// </summary>
    public void CanRespawnFromDead()
    {
        ESAsync.Save(fileKey, false);
        if (gameObject.activeSelf && _autoRespawn != null)
        {
            if (_health.IsAlive)
            {
                _autoRespawn.HealAndPositionInstant();
            }
            else
            {
                _autoRespawn.ReviveEnemiesInstant();
            }
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}
