/*
 * Swaps the king's feedback players for replacement ones, matched by name, through each
 * MMFeedbacks' feedbacksOverride field. On start it collects every MMFeedbacks under
 * KingVariables._theKing and applies its own replacement list. Each frame it watches what the king
 * stands on, applies a FeedbacksSurfaceOverride's list on landing there, and falls back when
 * leaving. Several instances can act on the same king feedbacks, and isMaster decides which
 * instance restores the defaults when the king lands on a plain surface.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Feedbacks;

public class FeedbacksOverride : MonoBehaviour
{
    [SerializeField] private List<MMFeedbacks> kingReplacements;
    [SerializeField] private bool isMaster;

    /// <summary>
    /// This array is empty until Start has run, which keeps Update idle until then.
    /// </summary>
    private MMFeedbacks[] _kingFeedbacks = new MMFeedbacks[0];
    private GameObject _lastSurface;
    private bool _surfaceOverrideApplied;

    private IEnumerator Start()
    {
        // Defers the lookup by one frame before reading KingVariables._theKing.
        yield return null;

        _kingFeedbacks = KingVariables._theKing.GetComponentsInChildren<MMFeedbacks>();
            
        ApplyReplacements(kingReplacements);
    }

    private void Update()
    {
        if (_kingFeedbacks.Length == 0) return;
        
        if (KingVariables._corgiController.State.IsCollidingBelow)
        {
            if (KingVariables._corgiController.StandingOn != _lastSurface)
            {
                _lastSurface = KingVariables._corgiController.StandingOn;

                if (_lastSurface.TryGetComponent(out FeedbacksSurfaceOverride surfaceOverride))
                {
                    _surfaceOverrideApplied = true;
                    ApplyReplacements(surfaceOverride.KingReplacements);   
                }
                else if (isMaster)
                {
                    RestoreFeedbacks();
                }
            }
        }
        else if(_lastSurface != null && _surfaceOverrideApplied)
        {
            _lastSurface = null;
            _surfaceOverrideApplied = false;
            RestoreFeedbacks();
        }
    }

    private void ApplyReplacements(List<MMFeedbacks> replacements)
    {
        if (replacements == null || replacements.Count <= 0) return;
        
        foreach (MMFeedbacks replacement in replacements)
        {
            if (replacement)
                ApplyReplacement(replacement);
        }
    }

    private void ApplyReplacement(MMFeedbacks replacement)
    {
        // Matches by GameObject name, so a replacement must share its target's name. The first
        // match wins, and a replacement with no match is ignored.
        MMFeedbacks found = _kingFeedbacks.FirstOrDefault(f => f.name == replacement.name);

        if (found == null) return;

        replacement.transform.SetParent(found.transform);
        replacement.transform.localPosition = Vector3.zero;
        replacement.transform.rotation = found.transform.rotation;

        // Stops both the previous override and the original before the swap, so neither keeps
        // playing.
        found.feedbacksOverride?.StopFeedbacks();
        found.StopFeedbacks();
        found.feedbacksOverride = replacement;
    }

    private void RestoreFeedbacks()
    {
        foreach (MMFeedbacks found in _kingFeedbacks)
        {
            found.feedbacksOverride?.StopFeedbacks();
            found.feedbacksOverride = null;
        }
        
        ApplyReplacements(kingReplacements);
    }

    /// <summary>
    /// Unlike RestoreFeedbacks, this leaves the king on its originals without reapplying
    /// kingReplacements.
    /// </summary>
    public void RestoreOriginalFeedbacks()
    {
        foreach (MMFeedbacks found in _kingFeedbacks)
        {
            if (found.feedbacksOverride == null) continue;
            
            // Check if override feedbacks was playing before restore so as to resume it
            var wasPlaying = found.feedbacksOverride.IsPlaying;
            found.feedbacksOverride.StopFeedbacks();
            found.feedbacksOverride = null;
            
            // Resume
            if(wasPlaying)
                found.PlayFeedbacks();
        }
    }

    public void PushOverrideFeedbacks()
    {
        ApplyReplacements(kingReplacements);
    }

    public void PushNewListOverrideFeedbacks(FeedbacksOverride newFeedbacksOverride)
    {
        // Takes the other component's list instance rather than a copy, then clears and reapplies
        // from scratch.
        kingReplacements = newFeedbacksOverride.GetComponent<FeedbacksOverride>().kingReplacements;
        RestoreFeedbacks();
    }
}
