/*
 * Splits a falling projectile in two the first time it lands. Update watches the CorgiController
 * for the just-grounded state. The coroutine then spawns an explosion, waits 0.1 seconds, launches
 * a left and a right copy with the configured forces, and destroys this object.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class InitialSpitController : MonoBehaviour
{
    CorgiController _corgiController;
    public float verticalForce;
    public float horizontalForce;
    public GameObject ballSplitToLeft;
    public GameObject ballSplitToRight;
    public GameObject Explosion;
    public GameObject impactPosition;
    public GameObject spitsPositions;
    /// <summary>
    /// The guard starts the coroutine only once, even if JustGotGrounded is reported again during
    /// the 0.1 second wait before destruction.
    /// </summary>
    private bool grounded = false;

    void Start()
    {
        _corgiController = GetComponent<CorgiController>();
    }

    void Update()
    {
        if (_corgiController.State.JustGotGrounded && !grounded)
        {
            grounded = true;
            StartCoroutine(nameof(splitInitialSpitBall));
        }
    }

    public IEnumerator splitInitialSpitBall()
    {
        Instantiate(Explosion, impactPosition.transform.position, Quaternion.identity);

        yield return new WaitForSeconds(0.1f);

        var _left = Instantiate(ballSplitToLeft, spitsPositions.transform.position, Quaternion.identity)
            .GetComponent<CorgiController>();
        // Both prefabs need a CorgiController. The left copy receives the negated horizontal
        // force, so the two copies move apart symmetrically.
        _left.AddVerticalForce(verticalForce);
        _left.AddHorizontalForce(-horizontalForce);

        var _right = Instantiate(ballSplitToRight, spitsPositions.transform.position, Quaternion.identity)
            .GetComponent<CorgiController>();
        _right.AddVerticalForce(verticalForce);
        _right.AddHorizontalForce(horizontalForce);

        Destroy(gameObject);
    }
}
