/*
 * Drives a finger attack that aims, extends, holds, retracts and then destroys itself. The Throw
 * coroutine sets the flags `_aim`, `_wait` and `_direction`, and Update reads them every frame.
 * While `_aim` is set, the path sprite lengthens. While `_wait` is clear, the finger, spark, nail,
 * particle shape and collider all grow or shrink together, depending on the sign of `_direction`.
 * When aimTime is zero or less, the extension waits until Shoot is called instead of waiting a
 * fixed time.
 */
using UnityEngine;

public class CradleBossFingerController : MonoBehaviour
{
    #region INSPECTOR

    [SerializeField] private float aimTime;
    [SerializeField] private float speed;
    [SerializeField] private float time;
    [SerializeField] private float retractWaitTime;
    [SerializeField] private SpriteRenderer fingerSpriteRenderer;
    [SerializeField] private SpriteRenderer SparkSpriteRenderer;
    [SerializeField] private SpriteRenderer SparkSpriteRenderer2;
    [SerializeField] private SpriteRenderer SparkSpriteRenderer3;
    [SerializeField] private ParticleSystem SparksParticles;
    [SerializeField] private SpriteRenderer NailSpriteRenderer;
    [SerializeField] private SpriteRenderer pathSpriteRenderer;

    #endregion
    private BoxCollider2D _boxCollider2D;
    private int _direction = 1;
    private bool _shoot;
    private bool _aim;
    private bool _wait;
    
    private void Awake()
    {
        _boxCollider2D = GetComponent<BoxCollider2D>();
    }
    private void Start()
    {
        StartCoroutine(Throw());
    }
    private void Update()
    {
        if (_aim)
        {
            var size = pathSpriteRenderer.size;
            // The path growth is multiplied by 60 so that `speed` reads as units per frame at 60
            // fps. Its position advances by half of that width gain (speed/4 against speed/2), so
            // for a centered sprite the near edge stays put while the far edge moves out. The
            // finger's localScale.x sign mirrors the direction.
            size.x += speed/2 * Time.deltaTime * 60f;
            pathSpriteRenderer.size = size;
            pathSpriteRenderer.transform.position += transform.right * (speed/4 * Time.deltaTime * 60f * fingerSpriteRenderer.transform.localScale.x);
        }
        
        if (!_wait)
        {
            // `_direction` +1 extends and -1 retracts. For example, with speed 10 and deltaTime
            // 0.02, move is 0.2: the finger and nail gain 0.2 in height, the sparks and particle
            // shape gain 0.1, and the object shifts 0.1 along its right axis.
            float move = speed * _direction * Time.deltaTime;
            // Shifting by half of the length change keeps the base of a centered sprite fixed.
            // Multiplying by localScale.x flips the shift when the finger is mirrored.
            transform.position += transform.right * ((move/2) * fingerSpriteRenderer.transform.localScale.x);
            
            var scale = SparksParticles.shape.scale.x;
            
            var fingerSpriteSize = fingerSpriteRenderer.size;
            var Spark1SpriteSize = SparkSpriteRenderer.size;
            var Spark2SpriteSize = SparkSpriteRenderer2.size;
            var Spark3SpriteSize = SparkSpriteRenderer3.size;
            var NailSpriteSize = NailSpriteRenderer.size;
            
            fingerSpriteSize.y += move;
            Spark1SpriteSize.y += move/2;
            Spark2SpriteSize.y += move/2;
            Spark3SpriteSize.y += move/2;
            NailSpriteSize.y += move;
            scale += move/2;
            
            fingerSpriteRenderer.size = fingerSpriteSize;
            SparkSpriteRenderer.size = Spark1SpriteSize;
            SparkSpriteRenderer2.size = Spark2SpriteSize;
            SparkSpriteRenderer3.size = Spark3SpriteSize;
            NailSpriteRenderer.size = NailSpriteSize;
            // ShapeModule is a struct that writes through to the particle system, so setting scale
            // on this copy changes the emitter. Only x follows the finger; y and z are reset to 1.
            var shapeModule = SparksParticles.shape;
            shapeModule.scale = new Vector3(scale, 1, 1);
            
            var size = _boxCollider2D.size;
            
            // The collider width follows the full move, signed by the finger's localScale.x, so it
            // stays in step with the finger sprite's length.
            size.x += move * fingerSpriteRenderer.transform.localScale.x;
            
            _boxCollider2D.size = size;
        }
    }

    private System.Collections.IEnumerator Throw()
    {
        // Holding `_wait` true from the start keeps the finger from growing during the first frame
        // and throughout the aim.
        _wait = true;
        yield return null;
        _aim = true;
        if (aimTime > 0)
        {
            yield return new WaitForSeconds(aimTime);
        }
        else
        {
            yield return new WaitUntil(()
                => _shoot);
        }
        _aim = false;
        // The extension lasts `time` seconds, and the path preview is hidden once the finger
        // starts moving.
        _direction = 1;
        _wait = false;
        pathSpriteRenderer.enabled = false;
        yield return new WaitForSeconds(time);
        _wait = true;
        yield return new WaitForSeconds(retractWaitTime);
        // Retracting at the same speed for the same `time` brings the sprites and collider back to
        // about their starting sizes before the object is destroyed.
        _direction = -1;
        _wait = false;
        yield return new WaitForSeconds(time);
        Destroy(gameObject);
    }

    /// <summary>
    /// Only has an effect when aimTime is zero or less, because the timed branch never reads
    /// `_shoot`.
    /// </summary>
    public void Shoot()
    {
        _shoot = true;
    }
    
}
