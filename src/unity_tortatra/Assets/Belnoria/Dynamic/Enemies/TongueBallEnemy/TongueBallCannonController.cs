/*
 * A cannon that eases its z rotation between a rest angle and the direction to the king, clamped
 * to ±maxAimAngle. _currentLerpValue moves toward 1 while aiming and toward 0 when not, and it
 * blends rest and target angles. Shoot plays the animation trigger, waits 0.3 s and spawns a
 * projectile with the cannon's pose. While a shot is pending, rotation is frozen.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class TongueBallCannonController : MonoBehaviour {
    private static readonly int AnimatorShoot = Animator.StringToHash("Shoot");
    
    [SerializeField, Header("Settings")] private float maxAimAngle;
    [SerializeField] private float aimSpeed;
    [SerializeField, Header("Prefabs")] private BouncingMissileController projectilePrefab;
    [SerializeField, Header("References")] private Animator cannonAnimator;
    [SerializeField] private Transform projectileSpawnPoint;
    [SerializeField] private MMFeedbacks shootFeedbacks;
    
    private CharacterSoulContainer _characterSoulContainer;
    
    private bool _aiming;
    private bool _shooting;

    public bool Aiming => _aiming;
    public bool Shooting => _shooting;
    public float InitialAngle => _initialAngle;

    /// <summary>
    /// The rest angle, read from the z Euler angle in Awake. The enemy controller uses it to pick
    /// which cannons aim.
    /// </summary>
    private float _initialAngle;
    private float _lastAngle;
    private float _currentLerpValue;

    private void Awake() {
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null) {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
        
        _initialAngle = transform.rotation.eulerAngles.z;
    }

    private void Update() {
        if (_shooting) return;
        
        // A frame-rate dependent ease: with aimSpeed 5 at 60 fps, each frame closes about 8% of
        // the gap.
        _currentLerpValue = Mathf.Lerp(_currentLerpValue, _aiming ? 1f : 0f, aimSpeed * Time.deltaTime);
        
        float newAngle;
        if (_aiming) {
            // The king's angle, signed and relative to the rest direction.
            var playerAngle = Vector2.SignedAngle(Quaternion.AngleAxis(_initialAngle, Vector3.forward) * Vector2.right, KingVariables._theKing.transform.position - transform.position);
            // With a rest angle of 90, maxAimAngle 30 and the king at +50 relative, the target 140
            // is clamped to 120.
            playerAngle = Mathf.Clamp(_initialAngle + playerAngle, _initialAngle - maxAimAngle, _initialAngle + maxAimAngle);
            newAngle = Mathf.Lerp(_initialAngle, playerAngle, _currentLerpValue);
            _lastAngle = newAngle;
        } else {
            // After aiming stops, the cannon swings from the last aimed angle back to rest as the
            // lerp value falls toward 0.
            newAngle = Mathf.Lerp(_initialAngle, _lastAngle, _currentLerpValue);
        }

        transform.rotation = Quaternion.AngleAxis(newAngle, Vector3.forward);
    }

    public void StartAim() {
        _aiming = true;
    }

    public void StopAim() {
        if (!_aiming) return;
        _aiming = false;
    }

    public void Shoot() {
        if (_shooting) return;
        StartCoroutine(ShootCoroutine());
    }
    
    private IEnumerator ShootCoroutine() {
        _shooting = true;
        
        cannonAnimator.SetTrigger(AnimatorShoot);
        yield return new WaitForSeconds(0.3f);
        // Spawned at the cannon's position with its current rotation, so the shot follows the
        // aimed angle.
        var projectile = Instantiate(projectilePrefab, transform.position, transform.rotation);

        if (_characterSoulContainer != null) {
            var soulContainerExtension = projectile.gameObject.AddComponent<CharacterSoulContainerExtension>();
            soulContainerExtension.SoulContainer = _characterSoulContainer;
        }
        
        _shooting = false;
    }

    /// <summary>
    /// Disabling cancels a pending shot. Both flags are reset here, since _shooting left true would
    /// block Shoot and freeze the aim.
    /// </summary>
    private void OnDisable() {
        StopAllCoroutines();
        _shooting = false;
        _aiming = false;
    }
}
