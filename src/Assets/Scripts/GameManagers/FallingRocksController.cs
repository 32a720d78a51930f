/*
 * Drops rockSolid prefabs in three fixed, repeating patterns at set world positions, one pattern
 * per platform. Update tries to start all three coroutines every frame. Each coroutine checks and
 * sets its own running flag, so only one copy of each pattern runs at a time. A new cycle starts
 * on the next frame after the previous one clears its flag. The three patterns run independently,
 * each timed by its own cooldown field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FallingRocksController : MonoBehaviour
{
    [SerializeField] private GameObject rockSolid;
    bool runningBigPlatformCoroutine;
    bool runningLeftLittlePlatformCoroutine;
    bool runningRightMediumPlatformCoroutine;
    [SerializeField] private float cooldownBigPlatform;
    [SerializeField] private float cooldownLeftLittlePlatform;
    [SerializeField] private float cooldownRightMediumPlatform;

    /// <summary>
    /// Sixteen positions 5 units apart, from x 895 down to 820, all at y -245.41; BigPlatform uses
    /// them by index.
    /// </summary>
    private Vector3[] spawnPositionsBigPlatform = {
        new Vector3(895f, -245.41f),
        new Vector3(890f, -245.41f),
        new Vector3(885f, -245.41f),
        new Vector3(880f, -245.41f),
        new Vector3(875f, -245.41f),
        new Vector3(870f, -245.41f),
        new Vector3(865f, -245.41f),
        new Vector3(860f, -245.41f),
        new Vector3(855f, -245.41f),
        new Vector3(850f, -245.41f),
        new Vector3(845f, -245.41f),
        new Vector3(840f, -245.41f),
        new Vector3(835f, -245.41f),
        new Vector3(830f, -245.41f),
        new Vector3(825f, -245.41f),
        new Vector3(820f, -245.41f),
    };

    /// <summary>
    /// Four positions 1.5 units apart; LeftLittlePlatform drops on each once per cycle, in the
    /// order 0, 3, 1, 2.
    /// </summary>
    private Vector3[] spawnPositionsLeftLittlePlatform = {
        new Vector3(796.5f, -181.5f),
        new Vector3(798f, -181.5f),
        new Vector3(799.5f, -181.5f),
        new Vector3(801f, -181.5f),
    };

    /// <summary>
    /// Nineteen positions. The first six share one height and are 5 units apart; the rest are
    /// spread out. RightMediumPlatform uses every index once per cycle, so reordering this array
    /// changes the pattern.
    /// </summary>
    private Vector3[] spawnPositionsRightMediumPlatform = {
        new Vector3(901.2f,-150.6f),
        new Vector3(906.2f,-150.6f),
        new Vector3(911.2f,-150.6f),
        new Vector3(916.2f,-150.6f),
        new Vector3(921.2f,-150.6f),
        new Vector3(926.2f,-150.6f),
        new Vector3(879.1f,-333.9f),
        new Vector3(886.6f,-355.5f),
        new Vector3(891.6f,-302.6f),
        new Vector3(896.2f,-302.6f),
        new Vector3(908.0f,-290.1f),
        new Vector3(914.8f,-289.0f),
        new Vector3(926.6f,-283.3f),
        new Vector3(942.6f,-289.4f),
        new Vector3(841.68f,-139.4f),
        new Vector3(825.74f,-129.81f),
        new Vector3(809.3f,-122.1f),
        new Vector3(818.1f,-108.8f),
        new Vector3(834.4f,-101.9f),
    };

    void Start()
    {
        
    }

    void Update()
    {      
        // These calls run every frame, but each coroutine exits at once while its flag is set, so
        // a call starts a pattern only after the previous cycle has finished.
        StartCoroutine(BigPlatform());
        StartCoroutine(LeftLittlePlatform());
        StartCoroutine(RightMediumPlatform());
    }

    private IEnumerator BigPlatform() {
        // The check and set happen before the first yield, so a second start in the same frame
        // already sees the flag.
        if(runningBigPlatformCoroutine)
            yield break;
        runningBigPlatformCoroutine = true;

        Instantiate(rockSolid, spawnPositionsBigPlatform[0], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsBigPlatform[5], Quaternion.identity);
        // One cycle drops 15 rocks, in pairs and then one single, across eight waits; with
        // cooldownBigPlatform 0.5 a cycle lasts 4 s.
        yield return new WaitForSeconds(cooldownBigPlatform);
        Instantiate(rockSolid, spawnPositionsBigPlatform[2], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsBigPlatform[8], Quaternion.identity);
        yield return new WaitForSeconds(cooldownBigPlatform);
        Instantiate(rockSolid, spawnPositionsBigPlatform[4], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsBigPlatform[10], Quaternion.identity);
        yield return new WaitForSeconds(cooldownBigPlatform);
        Instantiate(rockSolid, spawnPositionsBigPlatform[1], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsBigPlatform[6], Quaternion.identity);
        yield return new WaitForSeconds(cooldownBigPlatform);
        Instantiate(rockSolid, spawnPositionsBigPlatform[3], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsBigPlatform[7], Quaternion.identity);
        yield return new WaitForSeconds(cooldownBigPlatform);
        Instantiate(rockSolid, spawnPositionsBigPlatform[11], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsBigPlatform[15], Quaternion.identity);
        yield return new WaitForSeconds(cooldownBigPlatform);
        Instantiate(rockSolid, spawnPositionsBigPlatform[12], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsBigPlatform[14], Quaternion.identity);
        yield return new WaitForSeconds(cooldownBigPlatform);
        Instantiate(rockSolid, spawnPositionsBigPlatform[13], Quaternion.identity);
        yield return new WaitForSeconds(cooldownBigPlatform);
        
        // Cleared only after the final wait, so one cooldown also separates the last drop of a
        // cycle from the first drop of the next.
        runningBigPlatformCoroutine = false;
    }

    private IEnumerator LeftLittlePlatform() {
        if(runningLeftLittlePlatformCoroutine)
            yield break;
        runningLeftLittlePlatformCoroutine = true;
        
        // One rock per wait; with cooldownLeftLittlePlatform 1 a full cycle takes 4 s.
        Instantiate(rockSolid, spawnPositionsLeftLittlePlatform[0], Quaternion.identity);
        yield return new WaitForSeconds(cooldownLeftLittlePlatform);
        Instantiate(rockSolid, spawnPositionsLeftLittlePlatform[3], Quaternion.identity);
        yield return new WaitForSeconds(cooldownLeftLittlePlatform);
        Instantiate(rockSolid, spawnPositionsLeftLittlePlatform[1], Quaternion.identity);
        yield return new WaitForSeconds(cooldownLeftLittlePlatform);
        Instantiate(rockSolid, spawnPositionsLeftLittlePlatform[2], Quaternion.identity);
        yield return new WaitForSeconds(cooldownLeftLittlePlatform);

        runningLeftLittlePlatformCoroutine = false;
    }

    private IEnumerator RightMediumPlatform() {
        if(runningRightMediumPlatformCoroutine)
            yield break;
        runningRightMediumPlatformCoroutine = true;
        
        // Six waves of 3, 4, 3, 4, 3 and 2 rocks cover all 19 positions, with one cooldown after
        // each wave, six per cycle.
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[0], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[6], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[14], Quaternion.identity);
        yield return new WaitForSeconds(cooldownRightMediumPlatform);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[3], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[9], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[12], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[15], Quaternion.identity);
        yield return new WaitForSeconds(cooldownRightMediumPlatform);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[1], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[7], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[16], Quaternion.identity);
        yield return new WaitForSeconds(cooldownRightMediumPlatform);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[4], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[10], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[13], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[17], Quaternion.identity);
        yield return new WaitForSeconds(cooldownRightMediumPlatform);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[2], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[8], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[18], Quaternion.identity);
        yield return new WaitForSeconds(cooldownRightMediumPlatform);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[5], Quaternion.identity);
        Instantiate(rockSolid, spawnPositionsRightMediumPlatform[11], Quaternion.identity);
        yield return new WaitForSeconds(cooldownRightMediumPlatform);

        // As with the other patterns, clearing the flag after the last wait lets the next Update
        // start a new cycle.
        runningRightMediumPlatformCoroutine = false;
    }
}
