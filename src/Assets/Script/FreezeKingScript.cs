/*
 * Locks the king in place by re-applying a controlled-movement condition, zero horizontal force,
 * disabled horizontal movement and invulnerability every frame. An unfreeze releases the lock and
 * restores the Normal condition, keeping invulnerability for one more second. The coroutine
 * handles are static, so the instance and static entry points share one freeze and one pending
 * invulnerability timer, and both run on GameManager.Instance. A lighter movement-only freeze runs
 * on this component instead, and small helpers set pause and gravity flags on GameManager.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class FreezeKingScript : MonoBehaviour {
	private Character _character;
	private static Coroutine _freezeCoroutine = null;
	private static Coroutine _unFreezeInvulnerableCoroutine = null;
	private static Coroutine _movementFreezeCoroutine = null;

	// Start is called before the first frame update
	private void Start() {
		_character = KingVariables._theKing.GetComponent<Character>();
	}

	public void FreezeKing() {
		// A pending timer from an earlier unfreeze is stopped so it cannot switch invulnerability
		// off partway through this new freeze.
		if (_unFreezeInvulnerableCoroutine != null) {
			GameManager.Instance.StopCoroutine(_unFreezeInvulnerableCoroutine);
		}

		if (_freezeCoroutine != null) {
			GameManager.Instance.StopCoroutine(_freezeCoroutine);
		}

		_freezeCoroutine = GameManager.Instance.StartCoroutine(FreezeKingCoroutine());
	}

	public void FreezeKingFrames(int frames) {
		if (_unFreezeInvulnerableCoroutine != null) {
			GameManager.Instance.StopCoroutine(_unFreezeInvulnerableCoroutine);
		}

		if (_freezeCoroutine != null) {
			GameManager.Instance.StopCoroutine(_freezeCoroutine);
		}

		_freezeCoroutine = GameManager.Instance.StartCoroutine(FreezeKingCoroutine(frames));
	}

	public static void FreezeKingStatic() {
		if (_unFreezeInvulnerableCoroutine != null) {
			GameManager.Instance.StopCoroutine(_unFreezeInvulnerableCoroutine);
		}

		if (_freezeCoroutine != null) {
			GameManager.Instance.StopCoroutine(_freezeCoroutine);
		}

		_freezeCoroutine = GameManager.Instance.StartCoroutine(FreezeKingCoroutine());
	}

	/// <summary>
	/// Only frame 0 zeroes the whole force; later frames zero just the horizontal part. Nothing
	/// here undoes the lock when the frames run out, so an unfreeze call is still needed to restore
	/// the Normal condition and re-enable pausing.
	/// </summary>
	private static IEnumerator FreezeKingCoroutine(int frames = 30) {
		var arrows = FindObjectsOfType<NewCrystalArrowController>();
		foreach (var arrow in arrows)
			arrow.DestroyObject();
		GameManager.Instance.CantPause = true;

		for (var i = 0; i < frames; i++) {
			if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
				KingVariables._characterDash.StopDash();
			KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
			if (i == 0)
				KingVariables._Character._controller.SetForce(Vector2.zero);
			KingVariables._Character._controller.SetHorizontalForce(0);
			KingVariables._characterHorizontalMovement.FullyDisableHorizontalMovementController();
			KingVariables._health.Invulnerable = true;
			yield return null;
		}
	}

	public void UnFreezeKing() {
		// Stopping the loop first keeps it from setting ControlledMovement again on its next
		// frame, after the state is restored below.
		if (_freezeCoroutine != null) {
			GameManager.Instance.StopCoroutine(_freezeCoroutine);
		}

		GameManager.Instance.CantPause = false;
		KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
		KingVariables._characterHorizontalMovement.EnableHorizontalMovementController();
		_unFreezeInvulnerableCoroutine = GameManager.Instance.StartCoroutine(UnFreezeInvulnerable());
	}

	public static void UnFreezeKingStatic() {
		if (_freezeCoroutine != null) {
			GameManager.Instance.StopCoroutine(_freezeCoroutine);
		}

		GameManager.Instance.CantPause = false;
		KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
		KingVariables._characterHorizontalMovement.EnableHorizontalMovementController();
		_unFreezeInvulnerableCoroutine = GameManager.Instance.StartCoroutine(UnFreezeInvulnerable());
	}

	private static IEnumerator UnFreezeInvulnerable() {
		// This uses scaled time, so a lowered Time.timeScale lengthens the grace period.
		yield return new WaitForSeconds(1);
		KingVariables._health.Invulnerable = false;
	}

	public void CanPause() {
		GameManager.Instance.CantPause = false;
	}

	public void CantPause() {
		GameManager.Instance.CantPause = true;
	}

	public void GravityOn() {
		KingVariables._corgiController.GravityActive(true);
		// GameManager.freezeKingGravityOff records the state set on the controller; the static
		// pair below does the same.
		GameManager.Instance.freezeKingGravityOff = false;
	}

	public void GravityOff() {
		KingVariables._corgiController.GravityActive(false);
		GameManager.Instance.freezeKingGravityOff = true;
	}

	public static void GravityOnStatic() {
		KingVariables._corgiController.GravityActive(true);
		GameManager.Instance.freezeKingGravityOff = false;
	}

	public static void GravityOffStatic() {
		KingVariables._corgiController.GravityActive(false);
		GameManager.Instance.freezeKingGravityOff = true;
	}

	public void MovementFreezeKing() {
		if (_movementFreezeCoroutine != null) {
			StopCoroutine(_movementFreezeCoroutine);
		}

		_movementFreezeCoroutine = StartCoroutine(MovementFreezeKingCoroutine());
	}

	/// <summary>
	/// This runs on this component rather than on GameManager, so disabling the component stops the
	/// loop. It neither blocks pausing nor disables the horizontal movement controller, and it
	/// never zeroes vertical force.
	/// </summary>
	private IEnumerator MovementFreezeKingCoroutine(int frames = 30) {
		var arrows = FindObjectsOfType<NewCrystalArrowController>();
		foreach (var arrow in arrows)
			arrow.DestroyObject();

		for (var i = 0; i < frames; i++) {
			if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
				KingVariables._characterDash.StopDash();
			KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
			KingVariables._Character._controller.SetHorizontalForce(0);
			KingVariables._health.Invulnerable = true;
			yield return null;
		}
	}

	public void MovementUnFreezeKing() {
		if (_movementFreezeCoroutine != null) {
			StopCoroutine(_movementFreezeCoroutine);
		}

		KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
		KingVariables._characterHorizontalMovement.EnableHorizontalMovementController();
		// Invulnerability ends at once here, with no one-second grace as in UnFreezeKing.
		KingVariables._health.Invulnerable = false;
	}

	public void FreezeOneFrame() {
		FreezeKing();
		// UnFreezeKing is looked up by name and runs after one frame's worth of seconds, cutting
		// the 30-frame freeze short.
		Invoke("UnFreezeKing", Time.deltaTime);
	}

	public static void FreezePointOneStatic() {
		// While in a throne no freeze happens. Otherwise the freeze lasts 0.1 scaled seconds,
		// about 6 frames at 60 fps, before the 30-frame loop would finish.
		if (GameManager.Instance.inThrone) {
			return;
		}
		GameManager.Instance.StartCoroutine(FreezeOneFrameStaticCoroutine());
	}
	
	private static IEnumerator FreezeOneFrameStaticCoroutine() {
		FreezeKingStatic();
		yield return new WaitForSeconds(0.1f);
		UnFreezeKingStatic();
	}

	public void AvoidNormalState() {
		GameManager.Instance.avoidNormalState = true;
	}
}
