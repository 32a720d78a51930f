/*
 * Holds gamepad vibration settings as an MMFeedback. Play returns early when the feedback is
 * inactive, and _isPlaying is raised by PlayVibration and lowered by a stop.
 */
using System.Collections;

using MoreMountains.Feedbacks;

using UnityEngine;



[FeedbackPath("Vibration/PS5 GamePad Vibration")]

public class PS5VibrationFeedback : MMFeedback

{

	[UnityEngine.Range(0f, 1f)][SerializeField] private float volume = 1f;

	    /// an audio clip (any format supported by Unity) you can attach to this feedback
    [UnityEngine.SerializeField] private AudioClip clip;

    [UnityEngine.SerializeField] private bool stopAllBeforePlay;

    private AudioSource currentVibration;

    [UnityEngine.SerializeField] private bool stoppable;
	[UnityEngine.SerializeField] private bool loop;
	bool _isPlaying;
	IEnumerator StopVibrationBeforePlay()
	{		
	   if(clip == null) yield break;

	   yield break;
	}


	protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)

	{

		if (!Active) return;

	}

	protected override void CustomStopFeedback(Vector3 position, float attenuation = 1f)

	{
		// A stop is ignored unless stoppable is set and _isPlaying is raised.
		if(!stoppable || !_isPlaying) return;
		_isPlaying = false;
		

	}

	private void PlayVibration()

	{
		_isPlaying = true;
	}
}
