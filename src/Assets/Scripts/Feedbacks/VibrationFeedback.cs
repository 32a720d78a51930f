/*
 * Drives the two motors of Rewired player 0's gamepad from configurable vibration templates when
 * the feedback plays. Each motor gets its own template instance, chosen in the inspector by an
 * enum that indexes a prototype array. Playing starts one coroutine per motor, and StopVibration
 * cancels them and zeroes both motors. When spatial is set, Update scales each template's output
 * every frame by the king's distance from the source, through the shared SpatialIntensity
 * property.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

[FeedbackPath("Vibration/GamePad Vibration")]
public class VibrationFeedback : MMFeedback
{
	[Header("Spatial Settings"), SerializeField] 
	private bool spatial;
	[SerializeField, ShowIf("spatial")] 
	private bool followSource;
	[SerializeField, Min(0), ShowIf("spatial")] 
	private float maxDistance;
	
	/// <summary>
	/// Prototypes indexed by VibrationTemplates, so their order must match the enum. None maps to
	/// the base template, which sends nothing and ends after one frame.
	/// </summary>
	private readonly VibrationTemplate[] _templates = { new VibrationTemplate(), new FadeVibrationTemplate(), new IntermittentVibrationTemplate(), new CustomVibrationTemplate() };

	[Header("Vibration Settings"), SerializeField]
	private bool stoppable;
	/// <summary>
	/// Changing the enum in the inspector replaces leftMotorConfig with a fresh instance,
	/// discarding its earlier settings.
	/// </summary>
	[SerializeField, OnValueChanged("SelectLeftTemplate")] private VibrationTemplates leftMotor;
	/// <summary>
	/// SerializeReference lets the field keep the concrete template subtype and its fields.
	/// </summary>
	[SerializeField, SerializeReference, ShowIf("ShowLeftConfig")] 
	private VibrationTemplate leftMotorConfig;

	[SerializeField, OnValueChanged("SelectRightTemplate")] private VibrationTemplates rightMotor;
	[SerializeField, SerializeReference, ShowIf("ShowRightConfig")] 
	private VibrationTemplate rightMotorConfig;

	private enum VibrationTemplates
	{
		None,
		Fade,
		Intermittent,
		Custom
	}

	/// <summary>
	/// Fetched in both Start and CustomInitialization, so it is set whichever runs first.
	/// </summary>
	private Player _player;

	private bool _running;
	
	/// <summary>
	/// The world position captured when a vibration starts; it is used as the source when
	/// followSource is off.
	/// </summary>
	private Vector3 _startPosition;
	
	private void Start()
	{
		_player = ReInput.players.GetPlayer(0);
	}
	
	protected override void CustomInitialization(GameObject owner)
	{
		base.CustomInitialization(owner);
		_player = ReInput.players.GetPlayer(0);
	}

	private void Update()
	{
		if (!spatial || !_running) return;

		// Casting to Vector2 drops z, so distance is measured in the XY plane.
		Vector2 sourcePos = followSource ? transform.position : _startPosition;
		Vector2 kingPos = KingVariables._theKing.transform.position;
		float distance = Vector2.Distance(sourcePos, kingPos);
		
		// For example, maxDistance 10 and distance 4 give 0.6; at a distance of 10 or beyond, the
		// motors get 0.
		float intensityCoefficient = 1 - Mathf.Clamp01(distance / maxDistance);

		if (leftMotorConfig != null)
			leftMotorConfig.SpatialIntensity = intensityCoefficient;
		
		if (rightMotorConfig != null)
			rightMotorConfig.SpatialIntensity = intensityCoefficient;
	}

	[Button("PROBAR (SOLO EN PLAY)")]
	public void StartVibration()
	{
		// While a vibration runs, further starts are ignored rather than restarting it.
		if(!Application.isPlaying || _running) return;

		_startPosition = transform.position;
		StartCoroutine(PlayAnimations());
	}

	private IEnumerator PlayAnimations()
	{
		_running = true;

		Coroutine leftCoroutine = null;
		Coroutine rightCoroutine = null;

		// Intensity starts at full, and only Update lowers it when spatial is set.
		if (leftMotorConfig != null)
		{
			leftMotorConfig.SpatialIntensity = 1;
			leftCoroutine = StartCoroutine(leftMotorConfig.GetVibrateAnimation(_player, 0));
		}
			
		if (rightMotorConfig != null)
		{
			rightMotorConfig.SpatialIntensity = 1;
			rightCoroutine = StartCoroutine(rightMotorConfig.GetVibrateAnimation(_player, 1));
		}

		// Both coroutines already run side by side, so waiting for them in turn ends when the
		// longer one does.
		if(leftCoroutine != null)
			yield return leftCoroutine;
		
		if (rightCoroutine != null)
			yield return rightCoroutine;
		
		_running = false;
	}

	[Button("PARAR (SOLO EN PLAY)")]
	public void StopVibration()
	{
		if(!Application.isPlaying || !_running) return;
		
		// Stops every coroutine on this component, including both motor animations, then zeroes
		// the motors, since the cancelled animations no longer reach their own final reset.
		StopAllCoroutines();

		_player.SetVibration(0, 0);
		_player.SetVibration(1, 0);

		_running = false;
	}

	private bool ShowLeftConfig()
	{
		return leftMotorConfig != null;
	}

	private bool ShowRightConfig()
	{
		return rightMotorConfig != null;
	}

	private void SelectLeftTemplate()
	{
		// Activator needs a public parameterless constructor on each template type.
		leftMotorConfig = (VibrationTemplate)System.Activator.CreateInstance(_templates[(int)leftMotor].GetType());
	}

	private void SelectRightTemplate()
	{
		rightMotorConfig = (VibrationTemplate)System.Activator.CreateInstance(_templates[(int)rightMotor].GetType());
	}

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
    {
		// Skipped entirely when the GameManager's haveVibration setting is off.
		if (!Active || 
		        !PersistentSingleton<GameManager>.Instance.haveVibration) return;

		StartVibration();
    }

    protected override void CustomStopFeedback(Vector3 position, float attenuation = 1f)
    {
	    if (!stoppable) return;

	    StopVibration();
    }
}

[System.Serializable]
public class VibrationTemplate
{
	/// <summary>
	/// A multiplier in the range 0 to 1, applied to every intensity the template sends.
	/// VibrationFeedback sets it each frame when spatial is on.
	/// </summary>
	public float SpatialIntensity { get; set; }
	
	public virtual IEnumerator GetVibrateAnimation(Player player, int motorIndex)
	{
		// Nothing happens.
		yield return null;
	}
}

[System.Serializable]
public class FadeVibrationTemplate : VibrationTemplate
{
	[SerializeField, Min(0)] private float startDelay;
	[SerializeField, Min(0)] private float sustainDuration;
	[SerializeField] private float fadeInDuration;
	[SerializeField] private float fadeOutDuration;
	[SerializeField, Range(0, 1)] private float startIntensity;
	[SerializeField, Range(0, 1)] private float endIntensity;
	
	public override IEnumerator GetVibrateAnimation(Player player, int motorIndex)
	{
		// The delays use WaitForSeconds, which follows scaled time, while the ramps below advance
		// by unscaled delta time.
		yield return new WaitForSeconds(startDelay);
		
		if (fadeInDuration > 0)
		{
			// Advances i by the fraction of fadeInDuration that each frame took. For example, a
			// 0.5 s fade at 60 fps steps about 0.033 per frame, so it lasts about 30 frames.
			for (float i = 0; i <= 1; i += Time.unscaledDeltaTime / fadeInDuration)
			{
				player.SetVibration(motorIndex, Mathf.Lerp(startIntensity * SpatialIntensity, endIntensity * SpatialIntensity, i));
				yield return null;
			}

			yield return new WaitForSeconds(sustainDuration);
		}
		
		if (fadeOutDuration > 0)
		{
			// Sustain is held once if either fade exists; with neither fade, the motor goes
			// straight to 0.
			if(fadeInDuration <= 0)
				yield return new WaitForSeconds(sustainDuration);

			for (float i = 0; i <= 1; i += Time.unscaledDeltaTime / fadeOutDuration)
			{
				// Ramps back from endIntensity toward startIntensity.
				player.SetVibration(motorIndex, Mathf.Lerp(endIntensity * SpatialIntensity, startIntensity * SpatialIntensity, i));
				yield return null;
			}
		}
		
		player.SetVibration(motorIndex, 0);
	}
}

[System.Serializable]
public class IntermittentVibrationTemplate : VibrationTemplate
{
	[SerializeField, Min(0)] private float startDelay;
	[SerializeField, Min(1)] private int cycles;
	/// <summary>
	/// The Min attributes keep the per-frame step divisors above zero in the inspector.
	/// </summary>
	[SerializeField, Min(0.1f)] private float vibrateDuration;
	[SerializeField, Min(0.1f)] private float intervalDuration;
	[SerializeField, Range(0, 1)] private float minIntensity;
	[SerializeField, Range(0, 1)] private float maxIntensity;

	public override IEnumerator GetVibrateAnimation(Player player, int motorIndex)
	{
		yield return new WaitForSeconds(startDelay);
		
		// For example, 2 cycles of 0.2 s on and 0.1 s off give high, low, high, low, then 0.
		for (int i = 0; i < cycles; i++)
		{
			for (float j = 0; j <= 1; j += Time.unscaledDeltaTime / vibrateDuration)
			{
				player.SetVibration(motorIndex, maxIntensity * SpatialIntensity);
				yield return null;
			}
			for (float j = 0; j <= 1; j += Time.unscaledDeltaTime / intervalDuration)
			{
				player.SetVibration(motorIndex, minIntensity * SpatialIntensity);
				yield return null;
			}
		}
		
		player.SetVibration(motorIndex, 0);
	}
}

[System.Serializable]
public class ExplosionVibrationTemplate : VibrationTemplate
{
	[SerializeField, Min(0)] private float startDelay;
	[SerializeField, Min(0)] private float preExplosionDuration;
	[SerializeField, Min(0)] private float explosionDuration;
	[SerializeField, Range(0, 1)] private float preExplosionIntensity;
	[SerializeField, Range(0, 1)] private float explosionIntensity;

	public override IEnumerator GetVibrateAnimation(Player player, int motorIndex)
	{
		yield return new WaitForSeconds(startDelay);
		
		// A zero duration makes the step infinite, so that phase lasts a single frame.
		for (float j = 0; j <= 1; j += Time.unscaledDeltaTime / preExplosionDuration)
		{
			player.SetVibration(motorIndex, preExplosionIntensity * SpatialIntensity);
			yield return null;
		}
		for (float j = 0; j <= 1; j += Time.unscaledDeltaTime / explosionDuration)
		{
			player.SetVibration(motorIndex, explosionIntensity * SpatialIntensity);
			yield return null;
		}
		
		player.SetVibration(motorIndex, 0);
	}
}

[System.Serializable]
public class CustomVibrationTemplate : VibrationTemplate
{
	/// <summary>
	/// Curve time is in seconds and values run from 0 to 1; the animation lasts until the last
	/// key's time.
	/// </summary>
	[CurveRange(0, 0, float.PositiveInfinity, 1f, EColor.Clear), SerializeField, AllowNesting] 
	private AnimationCurve animation;
	
	public override IEnumerator GetVibrateAnimation(Player player, int motorIndex)
	{
		// An empty curve ends at once without touching the motor.
		if(animation.length < 1)
			yield break;
		
		Keyframe lastFrame = animation[animation.length - 1];

		// i accumulates unscaled seconds, so the curve plays in real time regardless of the time
		// scale.
		for (float i = 0f; i <= lastFrame.time; i += Time.unscaledDeltaTime)
		{
			player.SetVibration(motorIndex, animation.Evaluate(i) * SpatialIntensity);
			yield return null;
		}

		player.SetVibration(motorIndex, 0);
	}
}
