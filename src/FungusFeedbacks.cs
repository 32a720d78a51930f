/*
 * Acts as a Fungus writer listener, playing an optional MMFeedbacks set for each writer event.
 * OnStart plays one entry of onStartFeedbacks, chosen by indexStarFeedbacks. FungusAudioManager
 * sets that index through setIndexAudioVoiceListAndStartFeedback and resets it to -1 when the
 * dialogue ends.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class FungusFeedbacks : MonoBehaviour, IWriterListener
{
	[SerializeField, InfoBox("Cuando empieza un bloque SAY")]
	private List<MMFeedbacks> onStartFeedbacks = new List<MMFeedbacks>();
	[SerializeField, InfoBox("Cuando se pulsa el boton de continuar con el dialogo")]
	private MMFeedbacks onInputFeedbacks;
	[SerializeField, InfoBox("Cuando se hace una pausa en el texto (con una coma o un punto)")]
	private MMFeedbacks onPauseFeedbacks;
	[SerializeField, InfoBox("Cuando la pausar se termina")]
	private MMFeedbacks onResumeFeedbacks;
	[SerializeField, InfoBox("Cuando acaba un bloque SAY")]
	private MMFeedbacks onEndFeedbacks;
	[SerializeField, InfoBox("Cuando se han escrito todas las palabras")]
	private MMFeedbacks onAllWorldsWrittenFeedbacks;
	[SerializeField, InfoBox("Cuando se escribe una letra")]
	private MMFeedbacks onGlyphFeedbacks;
	/// <summary>
	/// -1 means no start feedback; OnStart and stopLastAudioVoiceFeedBacks skip negative values.
	/// </summary>
	private int indexStarFeedbacks = -1;

	public void OnInput()
	{
		onInputFeedbacks?.PlayFeedbacks();
	}

	public void OnStart(AudioClip audioClip)
	{
		if (onStartFeedbacks.Count > 0 && indexStarFeedbacks >= 0)
		{
			onStartFeedbacks[indexStarFeedbacks]?.PlayFeedbacks();
		}
	}

	public void OnPause()
	{
		onPauseFeedbacks?.PlayFeedbacks();
	}

	public void OnResume()
	{
		onResumeFeedbacks?.PlayFeedbacks();
	}

	/// <summary>
	/// The stopAudio argument is not consulted; only the end feedback plays.
	/// </summary>
	public void OnEnd(bool stopAudio)
	{
		onEndFeedbacks?.PlayFeedbacks();
	}

	public void OnAllWordsWritten()
	{
		onAllWorldsWrittenFeedbacks?.PlayFeedbacks();
	}

	public void OnGlyph()
	{
		onGlyphFeedbacks?.PlayFeedbacks();
	}

	/// <summary>
	/// Voiceover events are ignored.
	/// </summary>
	public void OnVoiceover(AudioClip voiceOverClip){}

	public void stopAllAudioVoiceFeedBacks()
	{
		if (onStartFeedbacks.Count > 0)
		{
			onStartFeedbacks.ForEach(feeback => feeback?.StopFeedbacks());
		}
	}

	public void stopLastAudioVoiceFeedBacks()
	{
		if (onStartFeedbacks.Count > 0 && indexStarFeedbacks >= 0)
		{
			onStartFeedbacks[indexStarFeedbacks]?.StopFeedbacks();
		}
	}

	public void setIndexAudioVoiceList(int index)
	{
		// Values at or past Count wrap to 0, e.g. 5 with 3 entries becomes 0; negatives are kept,
		// so -1 disables.
		indexStarFeedbacks = index >= onStartFeedbacks.Count ? 0 : index;
	}
	public void setIndexAudioVoiceListAndStartFeedback(int index)
	{
		// Every start feedback is stopped first so the previous voice does not overlap the new
		// one.
		stopAllAudioVoiceFeedBacks();
		setIndexAudioVoiceList(index);
		if (index >= 0)
		{
			// Unity's bool conversion treats a null or destroyed entry as false; a valid entry
			// that has a ListAudioFungusFeedBack gets 0 passed to OverrideIndexListAudioFungus.
			if (onStartFeedbacks.Count > 0 && onStartFeedbacks[indexStarFeedbacks])
			{
				if (onStartFeedbacks[indexStarFeedbacks].TryGetComponent(out ListAudioFungusFeedBack audioListFeedback))
				{
					audioListFeedback.OverrideIndexListAudioFungus(0);
				}
			}
		}
	}
}
