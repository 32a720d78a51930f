/*
 * A timeline clip asset that builds one behaviour playable per clip. The action comes from the
 * serialized template, and the target comes from resolving the exposed transform against the
 * graph's resolver.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[System.Serializable]
public class PC2DAddOrRemoveCameraTargetClip : PlayableAsset, ITimelineClipAsset
{
    public ExposedReference<Transform> cameraTarget;

    public PC2DAddOrRemoveCameraTargetBehaviour template = new PC2DAddOrRemoveCameraTargetBehaviour();

    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public TimelineClip ClipReference { get; set; }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        // Create clones the template, so the inspector's action carries over while the fields
        // below are set on the clone.
        var playable = ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>.Create(graph, template);
        PC2DAddOrRemoveCameraTargetBehaviour clone = playable.GetBehaviour();
        // Passes along the TimelineClip that the track's CreateTrackMixer assigned to this asset.
        clone.ClipReference = ClipReference;
        clone.cameraTarget = cameraTarget.Resolve(graph.GetResolver());
        return playable;
    }
}
