using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// The controller for the Sword impact attack turrets.
/// </summary>
public class SwordEnemyImpactController : MonoBehaviour
{
	#region PUBLIC_PROPERTIES

	/// <summary>
	/// The layers that the turret can impact.
	/// </summary>
	public LayerMask ImpactLayers => impactLayers;

	#endregion PUBLIC_PROPERTIES

	#region PRIVATE_FIELDS

	/// <summary>
	/// The layers that the turret can impact.
	/// </summary>
	[SerializeField] private LayerMask impactLayers;

	/// <summary>
	/// The project life time.
	/// </summary>
	[SerializeField] private float timeAlive;

	/// <summary>
	/// The movement speed.
	/// </summary>
	[SerializeField] private float speed;

	[Header("Trail")]
	/// <summary>
	/// If the swords have trail with them.
	/// </summary>
	[SerializeField] private bool haveTrail;

	/// <summary>
	/// The time between trail spawns.
	/// </summary>
	[SerializeField, ShowIf(nameof(haveTrail))] private float trailTimeBetweenSpawns;

	/// <summary>
	/// The time the trail last.
	/// </summary>
	[SerializeField, ShowIf(nameof(haveTrail))] private float trailTimeDestroyTime;

	/// <summary>
	/// The prefab of the trail.
	/// </summary>
	[SerializeField, ShowIf(nameof(haveTrail))] private GameObject trailPrefab;

	[Header("References")]
	/// <summary>
	/// Left sword rigidbody.
	/// </summary>
	[SerializeField] private Rigidbody2D leftBody;

	/// <summary>
	/// Right sword rigidbody.
	/// </summary>
	[SerializeField] private Rigidbody2D rightBody;

	[Header("Feedbacks")]
	/// <summary>
	/// The start feedback.
	/// </summary>
	[SerializeField] private MMFeedbacks leftFeedbacks;

	/// <summary>
	/// The end feedback.
	/// </summary>
	[SerializeField] private MMFeedbacks rightFeedbacks;

	/// <summary>
	/// Indicates the swords are done.
	/// </summary>
	private bool _stop;

	/// <summary>
	/// The next time that the sword trail will spawn.
	/// </summary>
	private float _trailNextTime;

	#endregion PRIVATE_FIELDS

	#region PRIVATE_METHODS

	/// <summary>
	/// Called when the turret is spawned.
	/// </summary>
	private IEnumerator Start()
	{
		// The first trail spawns on the first Update.
		_trailNextTime = Time.time;

		leftFeedbacks?.PlayFeedbacks();
		rightFeedbacks?.PlayFeedbacks();

		// After timeAlive, FixedUpdate pins both swords in place.
		yield return new WaitForSeconds(timeAlive);

		_stop = true;

		leftFeedbacks?.StopFeedbacks();
		rightFeedbacks?.StopFeedbacks();
	}

	/// <summary>
	/// Called every frame.
	/// </summary>
	private void Update()
	{
		if (haveTrail && _trailNextTime <= Time.time)
		{
			Destroy(Instantiate(trailPrefab, leftBody.transform.position, Quaternion.identity), trailTimeDestroyTime);
			Destroy(Instantiate(trailPrefab, rightBody.transform.position, Quaternion.identity), trailTimeDestroyTime);

			// Advancing from the scheduled time keeps a fixed cadence. After a long frame it
			// catches up with one spawn per frame. An interval of zero or less spawns every frame.
			_trailNextTime += trailTimeBetweenSpawns;
		}
	}

	/// <summary>
	/// Called every physics frame.
	/// </summary>
	private void FixedUpdate()
	{
		if (_stop)
		{
			leftBody.velocity = Vector2.zero;
			rightBody.velocity = Vector2.zero;

			return;
		}

		LeftBodyMove();
		RightBodyMove();
	}

	private void LeftBodyMove()
	{
		// The first probe looks ahead (local -right, 0.7). The second looks down (0.5). The third
		// starts lower and behind and casts forward 1 unit, finding the surface around an outer
		// corner.
		Vector2 origin = leftBody.position + (Vector2)leftBody.transform.up * .1f - (Vector2)leftBody.transform.right * .05f;

		RaycastHit2D hit = Physics2D.Raycast(origin, -leftBody.transform.right, .7f, impactLayers);

		if (!hit)
			hit = Physics2D.Raycast(origin, -leftBody.transform.up, .5f, impactLayers);

		if (!hit)
		{
			origin = leftBody.position - (Vector2)leftBody.transform.up * .3f - (Vector2)leftBody.transform.right * .05f;
			hit = Physics2D.Raycast(origin, leftBody.transform.right, 1, impactLayers);
		}

		if (hit)
		{
			// Snaps to the contact point and turns local up to the surface normal. The velocity
			// below then runs along that surface.
			leftBody.position = hit.point;
			leftBody.rotation = Vector2.SignedAngle(Vector2.up, hit.normal);
		}

		// The left sword moves along its local -x and the right sword along +x, so the two travel
		// apart.
		leftBody.velocity = Quaternion.AngleAxis(leftBody.rotation, Vector3.forward) * new Vector2(-speed, 0);
	}

	private void RightBodyMove()
	{
		Vector2 origin = rightBody.position + (Vector2)rightBody.transform.up * .1f + (Vector2)rightBody.transform.right * .05f;

		RaycastHit2D hit = Physics2D.Raycast(origin, rightBody.transform.right, .7f, impactLayers);

		if (!hit)
			hit = Physics2D.Raycast(origin, -rightBody.transform.up, .5f, impactLayers);

		if (!hit)
		{
			origin = rightBody.position - (Vector2)rightBody.transform.up * .3f + (Vector2)rightBody.transform.right * .05f;
			hit = Physics2D.Raycast(origin, -rightBody.transform.right, 1, impactLayers);
		}

		if (hit)
		{
			rightBody.position = hit.point;
			rightBody.rotation = Vector2.SignedAngle(Vector2.up, hit.normal);
		}

		rightBody.velocity = Quaternion.AngleAxis(rightBody.rotation, Vector3.forward) * new Vector2(speed, 0);
	}

	/// <summary>
	/// Called by Unity when the object renders on the scene.
	/// </summary>
	private void OnDrawGizmos()
	{
		// Draws the left sword's three probe origins and directions in the editor.
		Vector2 origin = leftBody.position + (Vector2)leftBody.transform.up * .1f - (Vector2)leftBody.transform.right * .05f;

		Vector2 target = -leftBody.transform.right * .5f;

		Gizmos.color = Color.cyan;
		Gizmos.DrawRay(origin, target);

		target = -leftBody.transform.up * .7f;

		Gizmos.color = Color.yellow;
		Gizmos.DrawRay(origin, target);

		origin = leftBody.position - (Vector2)leftBody.transform.up * .3f - (Vector2)leftBody.transform.right * .05f;

		target = leftBody.transform.right * 1f;

		Gizmos.color = Color.magenta;
		Gizmos.DrawRay(origin, target);
	}

	#endregion PRIVATE_METHODS
}
