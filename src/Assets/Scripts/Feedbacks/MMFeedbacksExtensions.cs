/*
 * Null-tolerant helpers for MMFeedbacks. Each returns first on a null or destroyed target, since
 * Unity's overloaded == treats destroyed objects as null. The force flag, on by default, decides
 * whether play or stop ignores IsPlaying.
 */
using UnityEngine;
using MoreMountains.Feedbacks;

public static class MMFeedbacksExtensions
{
    public static void Init(this MMFeedbacks feedbacks)
    {
        if (feedbacks != null)
            feedbacks.Initialization();
    }

    public static void Init(this MMFeedbacks feedbacks, GameObject owner)
    {
        if (feedbacks != null)
            feedbacks.Initialization(owner);
    }

    public static void Play(this MMFeedbacks feedbacks, bool force = true)
    {
        if (feedbacks == null)
            return;

        // With force false, a running sequence is left alone rather than restarted. This overload
        // also re-runs Initialization before each play.
        if (force || !feedbacks.IsPlaying)
        {
            feedbacks.Initialization();
            feedbacks.PlayFeedbacks();
        }
    }

    public static void Play(this MMFeedbacks feedbacks, Vector3 position, float attenuation = 1f, bool force = true)
    {
        if (feedbacks == null)
            return;

        // Unlike the parameterless Play, this overload does not initialize first.
        if (force || !feedbacks.IsPlaying)
            feedbacks.PlayFeedbacks(position, attenuation);
    }

    public static void Stop(this MMFeedbacks feedbacks, bool force = true)
    {
        if (feedbacks == null)
            return;

        if (force || feedbacks.IsPlaying)
            feedbacks.StopFeedbacks();
    }

    public static void Stop(this MMFeedbacks feedbacks, Vector3 position, float attenuation = 1f, bool force = true)
    {
        if (feedbacks == null)
            return;

        if (force || feedbacks.IsPlaying)
            feedbacks.StopFeedbacks(position, attenuation);
    }

    public static void ClearFeedbacks(this MMFeedbacks feedbacks)
    {
        if (feedbacks == null || feedbacks.Feedbacks == null)
            return;

        feedbacks.Feedbacks = null;
    }
}
