/*
 * Runs a tower enemy that links a beam to every shielded character within its detection radius and
 * removes beams that fall out of range or lose their target. A coroutine repeats a scan, release,
 * attach and animate cycle, splitting each stage across frames and stopping as soon as the tower
 * dies. The shields it can find come from a static list shared by all towers and filled once per
 * scene. Death clears every beam before the delayed kill, and revive restarts the scan.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class DefenseTowerEnemyController : IController
{
    [SerializeField]
    private CircleCollider2D detectorCollider;
    [SerializeField]
    private DefenseTowerBeamController beamPrefab;
    
    /// <summary>
    /// Maps each linked shield to the beam drawn to it; a key is present only while a beam was
    /// created for that shield.
    /// </summary>
    private readonly Dictionary<DefenseTowerBeanShield, DefenseTowerBeamController> _shields = new();

    private static readonly int AnimatorDeath = Animator.StringToHash("Death");

    private static readonly int AnimatorBeam = Animator.StringToHash("ActiveBeam");
    /// <summary>
    /// This list is static, so every tower shares it. Each Start clears it, and the first scan one
    /// frame later fills it again.
    /// </summary>
    private static readonly List<DefenseTowerBeanShield> ShieldsInScene = new ();

    private float _detectorDistance;
    private float _defaultSpeed;

    protected override void Awake()
    {
        base.Awake();
        // Only the collider's radius is needed as the detection distance, so the collider is
        // destroyed once it has been read.
        _detectorDistance = detectorCollider.radius;
        Destroy(detectorCollider);
    }

    protected override void Start()
    {
        base.Start();
        ShieldsInScene.Clear();
        StartCoroutine(DetectShields());
    }

    private IEnumerator DetectShields()
    {
        yield return null;
        // Only a tower that finds the list empty searches the scene, inactive shields included;
        // any others reuse the result.
        if (ShieldsInScene.Count <= 0)
        {
            ShieldsInScene.AddRange(FindObjectsOfType<DefenseTowerBeanShield>(true));
        }
        
        while (health.IsAlive)
        {
            // A shield counts only if its character Health is set, enabled, alive, active in the
            // hierarchy and closer than the detector radius.
            var shieldsInRange = ShieldsInScene
                                   .Where(s => s.CharacterHealth != null &&
                                      s.CharacterHealth.isActiveAndEnabled &&
                                      s.CharacterHealth.IsAlive &&
                                      s.CharacterHealth.gameObject.activeInHierarchy &&
                                      Vector2.Distance(s.transform.position, transform.position) < _detectorDistance)
                                   .ToList();

            yield return null;
            
            if(!health.IsAlive)
            {
                yield break;
            }
            
            // ToArray copies the matches first so entries can be removed from the dictionary
            // during the loop.
            foreach (var pair in _shields.Where(
                                                pair => !shieldsInRange.Contains(pair.Key) || !pair.Key.CharacterHealth.IsAlive).ToArray())
            {
                if (pair.Value != null)
                {
                    pair.Value.ClearShield();
                }
                else if (pair.Key != null)
                {
                    pair.Key.CloseShield();
                }
                _shields.Remove(pair.Key);
            }
            
            yield return null;
            
            if(!health.IsAlive)
            {
                yield break;
            }
            
            // Each new shield in range gets a fresh beam that follows the tower body, and the
            // shield is recorded so it is not linked twice.
            foreach (var shield in shieldsInRange.Where(s => !_shields.ContainsKey(s)))
            {
                var beam = Instantiate(beamPrefab, transform.position, Quaternion.identity);
                beam.SetOrigin(enemyBody.transform);

                beam.SetShield(shield);
                _shields.Add(shield, beam);
            }
            
            yield return null;
            
            characterAnimator.SetBool(AnimatorBeam, _shields.Count > 0);
        }
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        StopAllCoroutines();

        _defaultSpeed = characterFly.FlySpeed;
        characterFly.FlySpeed = 0f;

        characterAnimator.SetBool(AnimatorDeath, true);
        characterAnimator.SetBool(AnimatorBeam, false);

        StartCoroutine(DelayedDeath());
    }

    private IEnumerator DelayedDeath()
    {
        yield return null;
        // Beams are cleared one frame after death, and the respawn kill follows two seconds later.
        foreach (var beam in _shields.Values)
        {
            if (beam != null)
            {
                beam.ClearShield();
            }
        }
        
        _shields.Clear();
        yield return new WaitForSeconds(2f);
        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        characterFly.FlySpeed = _defaultSpeed;
        characterAnimator.SetBool(AnimatorDeath, false);
        StartCoroutine(DetectShields());
    }
}
