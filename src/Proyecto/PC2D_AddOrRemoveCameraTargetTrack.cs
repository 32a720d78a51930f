/*
 * A timeline track of add/remove camera target clips. Before creating the mixer, it gives each
 * clip asset its TimelineClip so that the behaviours can read the start time and rename the clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1f, 0f, 0.3403339f)]
[TrackClipType(typeof(PC2DAddOrRemoveCameraTargetClip))]
public class PC2DAddOrRemoveCameraTargetTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        foreach (var clip in GetClips())
        {
            var playableAsset = clip.asset as PC2DAddOrRemoveCameraTargetClip;
            
            // Clips whose asset is another type are skipped.
            if (playableAsset != null)
                playableAsset.ClipReference = clip;
        }

        return ScriptPlayable<PC2DAddOrRemoveCameraTargetMixerBehaviour>.Create(graph, inputCount);
    }
}
