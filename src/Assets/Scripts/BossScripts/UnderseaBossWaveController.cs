/*
 * Runs a spinning boss wave hazard. After spawning, it tweens the open angle from 360 down to the
 * configured value and passes a derived angle to the shader. When the tween ends, it fires the
 * animator trigger, sets LoadCompleted and schedules its own destruction. While the wave is alive,
 * trigger contacts run CheckInsideBorder, which uses a shared corner buffer and the openAngle that
 * the tween keeps rewriting. That test decides whether player projectiles are removed and whether
 * the player's damage component is on.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class UnderseaBossWaveController : MonoBehaviour {
    [SerializeField] private float borderSize;
    [SerializeField] private float openAngle;
    [SerializeField] private float loadDuration;
    [SerializeField] private bool randomDirection;
    [SerializeField] private Vector3 rotation;

    private Animator _animator;
    private SpriteRenderer _spriteRenderer;
    private DamageOnTouch _damageOnTouch;
    private MaterialPropertyBlock _propertyBlock;

    private readonly Vector2[] _corners = new Vector2[4];
    private static readonly int ShaderAngle = Shader.PropertyToID("_Angle");
    private static readonly int AnimatorFireWave = Animator.StringToHash("FireWave");

    public float OpenAngle {
        get => openAngle;
        set => openAngle = value;
    }

    public float LoadDuration {
        get => loadDuration;
        set => loadDuration = value;
    }

    public bool LoadCompleted { get; private set; }

    private void Awake() {
        _animator = GetComponent<Animator>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _damageOnTouch = GetComponent<DamageOnTouch>();
        _propertyBlock = new MaterialPropertyBlock();
        if (randomDirection) {
            // Integer Random.Range excludes its upper bound, so this gives -1 or 0 and reverses
            // the spin about half the time.
            var random = Random.Range(-1, 1);
            if (random < 0) {
                rotation *= -1;
            }
        }
    }

    private IEnumerator Start() {
        _damageOnTouch.enabled = false;
        // The tween reads openAngle and loadDuration only after this one-frame wait, so values set
        // through the properties before then are used.
        yield return null;
        DOVirtual.Float(360, openAngle, loadDuration, LoadTween).OnComplete(CompleteLoadTween);
    }

    private void Update() {
        transform.Rotate(rotation * Time.deltaTime);
    }

    private void LoadTween(float value) {
        openAngle = value;
        _spriteRenderer.GetPropertyBlock(_propertyBlock);
        // The shader receives 340 minus the current angle, so 360 sends -20 and an angle of 90
        // sends 250.
        _propertyBlock.SetFloat(ShaderAngle, 340 - value);
        _spriteRenderer.SetPropertyBlock(_propertyBlock);
    }

    private void CompleteLoadTween() {
        _animator.SetTrigger(AnimatorFireWave);
        LoadCompleted = true;
        // The object lives four seconds after firing.
        Destroy(gameObject, 4f);
    }

    private void OnTriggerStay2D(Collider2D other) {
        if (((LayerMask)LayerMask.GetMask("PlayerProjectiles")).Match(other)) {
            if (CheckInsideBorder(other.bounds) == false) { return; }
            if (other.TryGetComponent(out LightArrowController lightArrowController)) {
                lightArrowController.DestroyObject();
            } else if (other.TryGetComponent(out NewCrystalArrowController newCrystalArrowController)) {
                newCrystalArrowController.DestroyObject();
            } else if (other.TryGetComponent(out BouncingMissileController bouncingMissileController)) {
                bouncingMissileController.Impact();
            }
        } else {
            if (!other.CompareTag("Player")) { return; }
            // Damage stays on only while the player's box passes the border test, which is
            // rechecked every contact frame.
            _damageOnTouch.enabled = CheckInsideBorder(KingVariables._boxCollider2D.bounds);
        }
    }

    private bool CheckInsideBorder(Bounds bounds) {
        // Corners are taken relative to the King's transform into the reused four-slot buffer.
        bounds.GetCorners(KingVariables._theKing.transform, _corners);
        var local = transform;
        var size = borderSize;
        var angleOpen = openAngle / 2;
        var result = false;
        foreach (var corner in _corners) {
            // This is true only when a corner is both beyond borderSize and more than half the
            // open angle from local right. With openAngle 90, a corner 50° off qualifies but one
            // 30° off does not.
            if (Vector2.Distance(local.position, corner) > size && Vector2.Angle(local.right, corner - (Vector2)local.position) > angleOpen) {
                result = true;
                break;
            }
        }
        
        return result;
    }

    private void OnTriggerExit2D(Collider2D other) {
        if (!other.CompareTag("Player")) { return; }
        // Leaving the trigger always turns damage off, whatever the last test gave.
        _damageOnTouch.enabled = false;
    }

    /// <summary>
    /// Draws the two arc edges at plus and minus half the angle around local right, plus a downward
    /// ray of border length.
    /// </summary>
    private void OnDrawGizmosSelected() {
        var size = borderSize;
        var angle = openAngle / 2;
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(transform.position, Vector3.down * size);
        Gizmos.DrawRay(transform.position, transform.rotation * Quaternion.AngleAxis(-angle, Vector3.forward) * Vector3.right * size);
        Gizmos.DrawRay(transform.position, transform.rotation * Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.right * size);
    }
}
