/*
 * A one-shot initializer. On its first physics step it applies whichever of force, relative force,
 * velocity and angular velocity are enabled to the Rigidbody2D, then removes itself.
 */
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class InitialForce2D : MonoBehaviour
{
	[SerializeField] private bool applyForce;
	[SerializeField] [ShowIf(nameof(applyForce))] private ForceMode2D forceMode;
	[SerializeField] [ShowIf(nameof(applyForce))] private Vector2 force;
	[SerializeField] private bool applyRelativeForce;
	[SerializeField] [ShowIf(nameof(applyRelativeForce))] private ForceMode2D relativeForceMode;
	[SerializeField] [ShowIf(nameof(applyRelativeForce))] private Vector2 relativeForce;

	[SerializeField] private bool applyVelocity;
	[SerializeField] [ShowIf(nameof(applyVelocity))] private Vector2 velocity;
	
	[SerializeField] private bool applyAngularVelocity;
	[SerializeField] [ShowIf(nameof(applyAngularVelocity))] private float angularVelocity;

	private void FixedUpdate()
	{
		if (TryGetComponent(out Rigidbody2D rb))
		{
			if (applyForce) rb.AddForce(force, forceMode);
			if (applyRelativeForce) rb.AddRelativeForce(relativeForce, relativeForceMode);
			if (applyVelocity) rb.velocity = velocity;
			if (applyAngularVelocity) rb.angularVelocity = angularVelocity;
			
		}
		// Only this component is destroyed, not the GameObject. This happens even when no
		// Rigidbody2D is found, so the setup is tried only once.
		Destroy(this);
	}
}
