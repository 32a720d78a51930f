/*
 * Drives one falling feather: it spawns at a random size and sway phase, sinks at a speed tied to
 * its swing angle, and reacts once to the first qualifying hit. Start must run before Update so
 * the child Animator is in place. Update reads that Animator's rotation each frame, and
 * OnTriggerEnter2D clears the shared _move flag, which stops both the falling and any further hit
 * handling. On a hit it stops the sway and trails, then either spawns two ground waves through
 * WaveBossRush or shows its explosion, may drop an item, and removes itself three seconds later.
 */
using UnityEngine;
using NaughtyAttributes;
using MoreMountains.CorgiEngine;
using DG.Tweening;
using MoreMountains.Tools;

public class FenixFeatherController : MonoBehaviour
{

    [SerializeField] private float minFallSpeed;
    [SerializeField] private float maxFallSpeed;
    [SerializeField] private Animator pivot;
    [SerializeField] private GameObject feather;
    [SerializeField] private GameObject explosion;
    [SerializeField] private GameObject bossRushWavePrefab;
    /// <summary>
    /// x and y are the low and high bounds of the uniform scale picked in Start; the inspector
    /// slider keeps both within 0.1 to 1.
    /// </summary>
    [SerializeField, MinMaxSlider(0.1f, 1f)] private Vector2 size;
    
    public GameObject particles;

    private bool _move;
    private float _randomSeed;
    private AnimatorClipInfo[] aniClipInfo;

    void Start()
    {
        float scale = Random.Range(size.x, size.y);

        transform.localScale = new Vector3(scale, scale, 1);

        // A random normalized start time, so feathers spawned together don't sway in step.
        _randomSeed = Random.Range(0, 1f);
        _move = true;
        // Replaces any inspector value with the first child's Animator. That child must exist, and
        // its layer 0 must already be playing a clip, or aniClipInfo[0] fails.
        pivot = transform.GetChild(0).GetComponent<Animator>();
        aniClipInfo = pivot.GetCurrentAnimatorClipInfo(0);
        string name = aniClipInfo[0].clip.name;
        pivot.Play(name, 0, _randomSeed);
    }

    void Update()
    {
        if (_move) {
            float speed;

            // Turns the 0–360 euler angle into a signed one, so the ranges below work; for
            // example, 350 becomes -10.
            float z = pivot.transform.rotation.eulerAngles.z > 180 ? pivot.transform.rotation.eulerAngles.z - 360f: pivot.transform.rotation.eulerAngles.z;

            // Speed peaks at 13 degrees and falls off linearly to minFallSpeed at -17 and at 43;
            // for example, z = -2 is halfway, which gives the average of the two speeds. The clamp
            // below holds tilts outside that range at minFallSpeed.
            if (z < 13f) {
                speed = MMMaths.Remap(z, -17f, 13f, minFallSpeed, maxFallSpeed);
            } else {
                speed = MMMaths.Remap(z, 13f, 43f, maxFallSpeed, minFallSpeed);
            }
            
            transform.position -= (Vector3.up * (Mathf.Clamp(speed, minFallSpeed, maxFallSpeed) * Time.deltaTime));
            
        }
    }

    void OnTriggerEnter2D(Collider2D other) {
        
        if (_move)
        {
            // The shift builds the bit for the other object's layer, and any overlap with the mask
            // counts as a hit.
            if (other.CompareTag("Player") || (1 << other.gameObject.layer & LayerMask.GetMask("PlayerProjectiles", "Platforms", "Attack")) != 0) {
            
                pivot.enabled = false;
                _move = false;
                feather.SetActive(false);
                // Turning off emission stops new particles, while particles already alive can
                // finish.
                foreach (ParticleSystem ps in particles.GetComponentsInChildren<ParticleSystem>())
                {
                    var emission = ps.emission;
                    emission.enabled = false;
                }

                // On Mythic, landing on a static platform (one with no MovingPlatform component)
                // spawns waves instead of the explosion.
                if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic && (1 << other.gameObject.layer & LayerMask.GetMask("Platforms")) != 0 && !other.gameObject.GetComponent<MovingPlatform>()) {
                    WaveBossRush(other);
                }
                else {
                    explosion.SetActive(true);
                }

                if (GameManager.Instance.BossDifficulty != BossDifficulty.Mythic) {
                    // Outside Mythic, this object must carry a DropItemMethod component.
                    GetComponent<DropItemMethod>().Drop();
                }
                // The delay leaves time for the explosion and the trailing particles to play out.
                Destroy(gameObject, 3f);
            }
        }
    }

    public void WaveBossRush(Collider2D other) {
        
        Quaternion l_rotation = Quaternion.AngleAxis(180, Vector3.forward);
        // x comes from the point on the collider closest to the feather, and y from the collider's
        // own transform.
        Vector3 position = new Vector3(other.ClosestPoint(transform.position).x, other.gameObject.transform.position.y, 0);

        // Two copies spawn at the same point, one turned 180 degrees about z, so a prefab that
        // moves along its local right heads off in opposite directions.
        Instantiate(bossRushWavePrefab, position, l_rotation);
        Instantiate(bossRushWavePrefab, position, Quaternion.identity);
    }
}
