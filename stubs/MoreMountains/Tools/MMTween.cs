// Stand-in for MoreMountains Tools' MMTween: the easing curves named by the game, evaluated on a 0-1 progress.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMTween
    {
        public enum MMTweenCurve
        {
            LinearTween,
            EaseInExponential,
            EaseOutExponential
        }

        // The eased value between startValue and endValue at the time currentTime of [initialTime, endTime].
        public static float Tween(float currentTime, float initialTime, float endTime, float startValue, float endValue, MMTweenCurve curve)
        {
            float t = Mathf.Approximately(initialTime, endTime) ? 1f : Mathf.Clamp01((currentTime - initialTime) / (endTime - initialTime));
            return Mathf.LerpUnclamped(startValue, endValue, Evaluate(t, curve));
        }

        public static float Evaluate(float t, MMTweenCurve curve)
        {
            t = Mathf.Clamp01(t);
            switch (curve)
            {
                case MMTweenCurve.EaseInExponential: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case MMTweenCurve.EaseOutExponential: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                default: return t;
            }
        }
    }
}
