/*
 * Holds the replacement feedbacks that FeedbacksOverride applies while the king stands on this
 * object.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

public class FeedbacksSurfaceOverride : MonoBehaviour
{
    [SerializeField] private List<MMFeedbacks> kingReplacements;

    public List<MMFeedbacks> KingReplacements => kingReplacements;
}
