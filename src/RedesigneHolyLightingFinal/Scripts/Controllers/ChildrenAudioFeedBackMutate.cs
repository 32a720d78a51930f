/*
 * Scales the volume of audio feedbacks held by the child objects once at start, by one inspector
 * factor. Each direct child with an MMFeedbacks component has every SingleAudioFeedback and
 * RandomAudioFeedback entry multiplied in place. MutateEditorVolume routes a second pass through
 * MutateSafeVolume, whose flag blocks another pass for one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;

public class ChildrenAudioFeedBackMutate : MonoBehaviour
{
    bool isMutate;

    [SerializeField] [Range(0, 10)] float factorVolume = 1;
    void Start()
    {
        MutateVolumeFeedbacks();
    }

    void MutateVolumeFeedbacks()
    {
        // A factor of 1 would leave every volume unchanged, so the walk is skipped. Each pass
        // multiplies the current volume, so passes compound: 0.8 becomes 0.4 at factor 0.5, then
        // 0.2 on a second pass.
        if (factorVolume != 1)
        {
            //not perf but need one time
            foreach (Transform child in transform)
            {
                if (child.TryGetComponent(out MMFeedbacks feedbacksManager))
                {
                    feedbacksManager.Feedbacks.ForEach(delegate (MMFeedback feedback)
                    {
                        // The exact type is compared, so subclasses of these two feedback types
                        // are not scaled.
                        if (feedback.GetType() == typeof(SingleAudioFeedback))
                        {
                            (feedback as SingleAudioFeedback).Volume *= factorVolume;
                        }
                        else if (feedback.GetType() == typeof(RandomAudioFeedback))
                        {
                            (feedback as RandomAudioFeedback).Volume *= factorVolume;
                        }
                    });
                }
            }
        }
    }

    void MutateEditorVolume()
    {
        // The flag stops a second coroutine from starting while one is still inside its one-second
        // window.
        if (!isMutate && factorVolume != 0) StartCoroutine(MutateSafeVolume());          
    }

    IEnumerator MutateSafeVolume()
    {
        isMutate = true;
        MutateVolumeFeedbacks();
        yield return new WaitForSeconds(1f);
        isMutate = false;
    }
}
