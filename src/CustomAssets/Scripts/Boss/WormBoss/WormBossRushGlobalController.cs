/*
 * Coordinates the worm boss-rush fight. OnEnable publishes the latest enabled instance through the
 * static Instance. In Mythic difficulty, Start sets the global enemy damage multiplier, and
 * OnDestroy sets it back to 1. SpawnWorms spawns the first worm after 2 s and the second 15 s
 * later. The WormBossController found in each spawned worm's children is kept in FirstWorm and
 * SecondWorm. WormAttacking is a shared flag that is only stored here.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;
using System.Collections;
using MoreMountains.Tools;

public class WormBossRushGlobalController : MonoBehaviour
{

    public static WormBossRushGlobalController Instance;
    [SerializeField] private GameObject wormBossPrefab;
    [SerializeField] private GameObject wormBossPrefab2nd;
    [SerializeField] private Transform wormBossSpawnPosition;

    WormBossController _firstWorm, _secondWorm;

    public WormBossController FirstWorm { get => _firstWorm; set => _firstWorm = value; }
    public WormBossController SecondWorm { get => _secondWorm; set => _secondWorm = value; }

    bool _wormAttacking;

    public bool WormAttacking { get => _wormAttacking; set => _wormAttacking = value; }

    [SerializeField] private int mythicDamageMultiplier = 2;

    private void Start()
    {
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
        }
    }
    void OnEnable()
    {
        Instance = this;
    }
    void OnDestroy() {
        if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            GameManager.Instance.enemyDamageMultiplier = 1;
        }
    }


    public void SpawnWorms()
    {
        StartCoroutine(SpawnWormsCoroutine());
    }

    private IEnumerator SpawnWormsCoroutine()
    {
        yield return new WaitForSeconds(2);
        _firstWorm = Instantiate(wormBossPrefab, wormBossSpawnPosition.position, Quaternion.identity).GetComponentInChildren<WormBossController>();
        yield return new WaitForSeconds(15);
        // Same x and y as the first worm, with z set to 0.02 so the two are drawn at different
        // depths.
        _secondWorm = Instantiate(wormBossPrefab2nd, new Vector3(wormBossSpawnPosition.position.x, wormBossSpawnPosition.position.y, .02f), Quaternion.identity).GetComponentInChildren<WormBossController>();
    }


}
