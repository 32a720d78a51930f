/*
 * Adds Physics2D.gravity times mass times the fixed timestep to the Rigidbody2D's velocity each
 * physics step.
 */
using UnityEngine;

public class FakeGravity2D : MonoBehaviour
{

    private Rigidbody2D _rigidbody2D;
    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        _rigidbody2D.velocity += (Physics2D.gravity * (_rigidbody2D.mass * Time.fixedDeltaTime));

    }
}
