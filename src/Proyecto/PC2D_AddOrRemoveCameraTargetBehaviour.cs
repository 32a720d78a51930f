/*
 * Holds the per-clip data of the add/remove camera target track: the target transform and the
 * action that the mixer reads. When the graph starts, it renames its timeline clip after that
 * action.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[System.Serializable]
public class PC2DAddOrRemoveCameraTargetBehaviour : PlayableBehaviour
{
    public Transform cameraTarget;
    public PC2DAddOrRemoveCameraTarget action;

    public float ClipStartTime
    {
        get { return (float)ClipReference.start; }
    }

    public TimelineClip ClipReference { get; set; }
    
    public override void OnGraphStart (Playable playable)
    {
        // ClipReference is copied in by the clip asset when this behaviour is created, and it must
        // be non-null here.
        ClipReference.displayName = (action == PC2DAddOrRemoveCameraTarget.Add)?"Add Camera Target":"Remove Camera Target";

        base.OnGraphStart(playable);
    }
}
