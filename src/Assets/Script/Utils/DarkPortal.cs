/*
 * Runs a scripted teleport when the portal spawns. With a tutorial or after-dash flag it shows the
 * tutorial texture and, after the open animation and waits, loads a fixed scene. Otherwise it
 * freezes the king and makes him fully invulnerable, then picks the portable throne as origin and
 * the last saved throne, or a fixed library throne, as destination. It gives up if either is
 * missing. If not, it captures the current view into the origin throne's portal texture, shows the
 * destination's texture and loads the destination's entry point.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Rendering;
using Input = UnityEngine.Input;

public class DarkPortal : MonoBehaviour {
	private static readonly int KingAnimatorWalkBackground = Animator.StringToHash("WalkBackground");
	private static readonly int PortalAnimatorOpen = Animator.StringToHash("Open");
	[SerializeField]
	private Animator portalAnimator;
	[SerializeField]
	private SpriteRenderer portalRenderer;
	[SerializeField]
	private MMFeedbacks portalInFeedbacks;
	[SerializeField]
	private bool portalToLibrary;
	[SerializeField]
	private bool portalToTutorial;
	[SerializeField]
	private bool portalToLibraryAfterDash;
	public Texture portalTextureTutorial;

	private static readonly int InnerTexture = Shader.PropertyToID("_InnerTexture");

	/// <summary>
	/// Unity runs an IEnumerator Start as a coroutine, so the waits below span frames. One frame
	/// after the texture is set the portal opens, two seconds later the king walks in, and one
	/// second after that the level loads.
	/// </summary>
	private IEnumerator Start() {
		if (portalToTutorial || portalToLibraryAfterDash) {
			var mpb = new MaterialPropertyBlock();
			portalRenderer.GetPropertyBlock(mpb);
			mpb.SetTexture(InnerTexture, portalTextureTutorial);
			portalRenderer.SetPropertyBlock(mpb);
			yield return null;
			portalAnimator.SetBool(PortalAnimatorOpen, true);
			portalInFeedbacks?.PlayFeedbacks();
			yield return new WaitForSeconds(2);
			KingVariables._kingAnimator.SetBool(KingAnimatorWalkBackground, true);
			yield return new WaitForSeconds(1f);
			// The after-dash flag wins when both flags are set: it sends the king to TheLibrary
			// with entry index 3, otherwise to Brarolio Tutorial with index 0.
			GameManager.Instance.StorePointsOfEntry(portalToLibraryAfterDash ? "TheLibrary" : "Brarolio Tutorial", portalToLibraryAfterDash ? 3 : 0, Character.FacingDirections.Right);
			LevelManager.Instance.GotoLevel(portalToLibraryAfterDash ? "TheLibrary" : "Brarolio Tutorial");
			FreezeKingScript.UnFreezeKingStatic();
			yield break;
		}

		FreezeKingScript.FreezeKingStatic();
		KingVariables._health.TotalInvulnerable = true;
		foreach (var throne in GameManager.Instance.thrones) {
			if (throne.sceneName.Equals("PortableThrone")) {
				throne.available = true;
				GameManager.Instance.ThroneFrom = throne;
				break;
			}
		}

		// The destination is the first available throne whose scene matches the saved
		// LastThroneScene; portalToLibrary then overrides it with index 3 of the thrones list.
		var lastThroneScene = ESAsync.Load("LastThroneScene", "");
		foreach (var throne in GameManager.Instance.thrones) {
			if (throne.sceneName.Equals(lastThroneScene) && throne.available) {
				GameManager.Instance.ThroneTo = throne;
				break;
			}
		}

		if (portalToLibrary) {
			GameManager.Instance.ThroneTo = GameManager.Instance.thrones[3];
		}

		// Aborting undoes the freeze and invulnerability set above and removes the portal without
		// opening it.
		if (GameManager.Instance.ThroneFrom == null || GameManager.Instance.ThroneTo == null) {
			FreezeKingScript.UnFreezeKingStatic();
			KingVariables._health.TotalInvulnerable = false;
			Destroy(gameObject);
			yield break;
		}

		// This starts before the destination texture is set, but it waits for end of frame, so the
		// capture happens after this frame renders.
		StartCoroutine(SaveThumbnailScreenShot());
		{
			var mpb = new MaterialPropertyBlock();
			// A property block overrides _InnerTexture on this renderer only, leaving the shared
			// material unchanged.
			portalRenderer.GetPropertyBlock(mpb);
			mpb.SetTexture(InnerTexture, portalToTutorial ? portalTextureTutorial : GameManager.Instance.ThroneTo.portalTexture);
			portalRenderer.SetPropertyBlock(mpb);
		}
		yield return null;
		portalAnimator.SetBool(PortalAnimatorOpen, true);
		portalInFeedbacks?.PlayFeedbacks();
		yield return new WaitForSeconds(2);
		KingVariables._kingAnimator.SetBool(KingAnimatorWalkBackground, true);
		yield return new WaitForSeconds(1f);
		if (!portalToTutorial) {
			GameManager.Instance.StorePointsOfEntry(GameManager.Instance.ThroneTo.sceneName, GameManager.Instance.ThroneTo.entryPointIndex,
				(Character.FacingDirections)(KingVariables._Character.IsFacingRight ? 1 : 0));
			LevelManager.Instance.GotoLevel(GameManager.Instance.ThroneTo.sceneName);
		} else {
			GameManager.Instance.StorePointsOfEntry("Brarolio Tutorial", 0, Character.FacingDirections.Right);
			LevelManager.Instance.GotoLevel("Brarolio Tutorial");
		}
		yield return new WaitForSeconds(0.5f);
		FreezeKingScript.UnFreezeKingStatic();
		KingVariables._health.TotalInvulnerable = false;
	}

	private IEnumerator SaveThumbnailScreenShot() {
		yield return new WaitForEndOfFrame();

		Texture2D tempTexture;
		// A 1024x1024 float texture is created once and stored on the origin throne, so later
		// captures reuse it.
		if (GameManager.Instance.ThroneFrom.portalTexture == null) {
			tempTexture = new Texture2D(1024, 1024, TextureFormat.RGBAFloat, false, false);
			GameManager.Instance.ThroneFrom.portalTexture = tempTexture;
		} else {
			tempTexture = (Texture2D) GameManager.Instance.ThroneFrom.portalTexture;
		}
		var cam = Camera.main;
		var volume = GameObject.FindWithTag("MotionBlurVolume").GetComponent<Volume>();
		if (cam == null) {
			yield break;
		}

		// Motion blur and the TransparentFX layer are switched off only for this render and put
		// back afterwards.
		volume.enabled = false;

		LayerMask cullingMask = cam.cullingMask;
		cullingMask.Subtract(LayerMask.GetMask("TransparentFX"));
		cam.cullingMask = cullingMask;
		var tempRT = RenderTexture.active;
		var tempCameraRT = cam.targetTexture;
		var tempTargetRT = new RenderTexture(tempTexture.width, tempTexture.height, 24);
		RenderTexture.active = tempTargetRT;
		cam.targetTexture = tempTargetRT;
		// Renders into a temporary target matching the texture's size with a 24-bit depth buffer.
		// It then reads the result back into the texture and uploads it with Apply before the
		// previous active and camera targets are restored.
		cam.Render();
		tempTexture.ReadPixels(new Rect(0, 0, Mathf.Min(tempTexture.width, tempTargetRT.width), Mathf.Min(tempTexture.height, tempTargetRT.height)),
			0, 0);
		tempTexture.Apply();
		cullingMask = cam.cullingMask;
		cullingMask.Add(LayerMask.GetMask("TransparentFX"));
		cam.cullingMask = cullingMask;
		RenderTexture.active = tempRT;
		cam.targetTexture = tempCameraRT;
		volume.enabled = true;
	}
}
