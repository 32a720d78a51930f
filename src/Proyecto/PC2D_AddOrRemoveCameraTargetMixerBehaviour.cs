/*
 * Fires camera target changes from a timeline. Each frame it reads the root playable's time. For
 * every clip whose start lies between last frame's time and this frame's, it adds or removes that
 * clip's transform on the ProCamera2D singleton. It only acts in play mode, and it detects the
 * crossing by comparing against _currentTime.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PC2DAddOrRemoveCameraTargetMixerBehaviour : PlayableBehaviour
{
    private float _currentTime;
    
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // Number of clips on this track
        var inputCount = playable.GetInputCount ();

        // Uses root timeline time, because ClipStartTime is the clip's start on the timeline.
        float currentTime = (float) playable.GetGraph().GetRootPlayable(0).GetTime();

        // Loop through all the clips
        for (int i = 0; i < inputCount; i++)
        {
            var inputPlayable = (ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>)playable.GetInput(i);
            var input = inputPlayable.GetBehaviour();

            if (Application.isPlaying)
            {
                // If just passed clip start
                if (_currentTime <= input.ClipStartTime && currentTime > input.ClipStartTime)
                { 
                    if (input.action == PC2DAddOrRemoveCameraTarget.Add)
                    {
                         Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.AddCameraTarget(input.cameraTarget, 1, 1, 0, Vector2.zero);
                    }
                    else
                    {
                        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.RemoveCameraTarget(input.cameraTarget);
                    }
                }
            }
        }

        // Stored after the loop, outside play mode too, to serve as next frame's previous time.
        _currentTime = currentTime;
    }
}
