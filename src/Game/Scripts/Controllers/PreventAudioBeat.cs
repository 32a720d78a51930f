/*
 * Groups SingleAudioFeedback sources by controller tag and direction so that each group sounds
 * through one source. The group's first entry plays, placed at the centre of the group with a
 * widened spatial vector. addMmFeedBack joins a source to a matching group or opens a new one,
 * which starts playing a frame later and is dropped after delayDestroy seconds. A looping
 * coroutine prunes destroyed sources from loop-and-moving groups every checkTime seconds and
 * recentres them.
 */
using System.Linq; 
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PreventAudioBeat : MonoBehaviour 
{

    public float checkTime = 1;
    public List<MmFeedBacksAudioController> audioControllers;

    void Start()
    {
        StartCoroutine(CheckAudioControllersLoopAndPosition());
	}

    IEnumerator playLifeComponent(MmFeedBacksAudioController controller)
    {
        yield return new WaitForSeconds(0f);

        // IsPlaying stops the first entry from being started twice. Only that entry is played for
        // the whole group.
        if (!controller.IsPlaying)
        {
            controller.IsPlaying = true;
            controller.AudioFeedback[0].Play(controller.Centre, 1);
            controller.AudioFeedback[0].MutateSpacialClip(controller.SpacialVector);
        }
    }

    #region Functions

    public void addMmFeedBack(SingleAudioFeedback _audioFeedback, string _tadController, float delayDestroy,Vector2 direction, bool isLoopAndMoving = false, bool controlArea = false)
    {
        foreach (MmFeedBacksAudioController feedBacksAudioController in audioControllers)
        {
            if (feedBacksAudioController.FieldController.Equals(_tadController) && checkVectorValue(feedBacksAudioController.Direction,direction))
            {
                if (!isLoopAndMoving)
                {
                    feedBacksAudioController.AudioFeedback.Add(_audioFeedback);
                    CalculateCenterAndSpacialVector(feedBacksAudioController);
                    return;
                }
                else
                {
                    // For a loop-and-moving group, destroyed sources are pruned first. The call
                    // then repeats with isLoopAndMoving false, so the source is appended to the
                    // same group.
                    UpdateLifeListLoopAndMove(feedBacksAudioController);
                    addMmFeedBack(_audioFeedback, _tadController, delayDestroy, direction);
                    return;
                }
            }
        }

        // No group matched, so a new one opens with this source as its first, playing entry.
        audioControllers.Add(new MmFeedBacksAudioController(_tadController,
                        new List<SingleAudioFeedback> { _audioFeedback }, isLoopAndMoving, direction));

        StartCoroutine(DelayDestroyMmFeedBacksAudioController(audioControllers[audioControllers.Count - 1], delayDestroy));
        StartCoroutine(playLifeComponent(audioControllers[audioControllers.Count - 1]));
    }

    public bool checkVectorValue( Vector2 directionController, Vector2 directionFeedback)
    {
        if(directionController == directionFeedback)
        {
            return true;
        }
        return false;
    }

    public void removeMmFeedBack(SingleAudioFeedback _audioFeedback, string _tadController)
    {
        foreach (MmFeedBacksAudioController mmFeedBacksAudioController in audioControllers)
        {
            if (mmFeedBacksAudioController.FieldController.Equals(_tadController))
            {
                // Removes the source from every group with this tag, whatever its direction. An
                // emptied group stays listed until its delayed removal.
                mmFeedBacksAudioController.AudioFeedback.Remove(_audioFeedback);
            }
        }
    }

    private void UpdateLifeListLoopAndMove(MmFeedBacksAudioController audioFeedbacks)
    {
        if (audioFeedbacks.AudioFeedback.Count <= 1) return;

        // RemoveAll with !feedback drops entries whose Unity object has been destroyed.
        int destroyNull = audioFeedbacks.AudioFeedback.RemoveAll(feedback => !feedback);
        if (audioFeedbacks.AudioFeedback.Count == 0) return;

        RecalculateCenterAndSpacialVector(audioFeedbacks);
        // If destroyed entries were removed and the new first entry reports no matching instance,
        // playback restarts through it.
        if (destroyNull> 0 && !audioFeedbacks.AudioFeedback[0].AnyInstanceMatch())
        {
            audioFeedbacks.IsPlaying = false;
            StartCoroutine(playLifeComponent(audioFeedbacks));
        }
    }

    private void RecalculateCenterAndSpacialVector(MmFeedBacksAudioController controller)
    {
        controller.RestartValues();
        CalculateCenterAndSpacialVector(controller);
    }

    private void CalculateCenterAndSpacialVector(MmFeedBacksAudioController controller)
    {
        // Takes the corners of the box around all entries: centrePos is the max x and y, and
        // spacialPos is the min. The list must not be empty, because Max and Min throw on an empty
        // sequence.
        var centrePos = new Vector2(controller.AudioFeedback.Max(game => game.transform.position.x),
                                    controller.AudioFeedback.Max(game => game.transform.position.y));
        var spacialPos = new Vector2(controller.AudioFeedback.Min(game => game.transform.position.x),
                                    controller.AudioFeedback.Min(game => game.transform.position.y));

        // Setting Centre also moves the first entry's GameObject to that point.
        controller.Centre = Vector3.Lerp(centrePos, spacialPos, 0.5f);
        // Example: entries at (0,0) and (4,2) give a Centre of (2,1). The corner-to-centre
        // distance is about 2.24, so about 1.12 is added to both axes of the first entry's spatial
        // vector.
        var colliderSpacial = Vector2.Distance(centrePos, controller.Centre) * 0.5f;
        controller.SpacialVector = controller.AudioFeedback[0].SpacialVector + new Vector2(colliderSpacial, colliderSpacial);

        if (controller.IsPlaying)
            controller.AudioFeedback[0].MutateSpacialClip( controller.SpacialVector);
    }

    #endregion

    #region IEnumerators

    IEnumerator CheckAudioControllersLoopAndPosition()
    {
        while (true)
        {
            yield return new WaitWhile(() => audioControllers.Count == 0);
            audioControllers.ForEach(controller =>
           {
               if (controller.IsLoopAndMoving)
               {
                   UpdateLifeListLoopAndMove(controller);
               }
           });
            yield return new WaitForSeconds(checkTime);
        }
    }

    IEnumerator DelayDestroyMmFeedBacksAudioController(MmFeedBacksAudioController audioController, float delay)
    {
        yield return new WaitForSeconds(delay);
        // This only drops the group from the list. A later addMmFeedBack with the same tag and
        // direction opens a fresh one.
        audioControllers.Remove(audioController);
    }

    #endregion
}

/// <summary>
/// Represents one group of audio sources. Entry 0 is the one that plays, and its transform follows
/// Centre.
/// </summary>
[System.Serializable]
public class MmFeedBacksAudioController
{
    private string tadController;
    private List<SingleAudioFeedback> audioFeedback;
    private bool isLoopAndMoving;
    private bool isPlaying;
    private Vector3 centre;
    private Vector2 spacialVector;
    private Vector2 direction;

    /// <summary>
    /// audioFeedback must hold at least one entry, which seeds the centre and the spatial vector.
    /// </summary>
    public MmFeedBacksAudioController(string tadController, List<SingleAudioFeedback> audioFeedback,bool isLoopAndMoving, Vector2 direction)
    {
        this.tadController = tadController;
        this.audioFeedback = audioFeedback;
        this.isLoopAndMoving = isLoopAndMoving;
        this.direction = direction;
        centre = this.audioFeedback[0].gameObject.transform.position;
        spacialVector = this.audioFeedback[0].SpacialVector;
    }

    public void RestartValues()
    {
        // Also resets the loop flag from the first entry, so a recentred group may stop being
        // treated as loop-and-moving.
        isLoopAndMoving = audioFeedback[0].Loop;
        centre = audioFeedback[0].gameObject.transform.position;
        spacialVector = audioFeedback[0].SpacialVector;
    }

    #region getters and setters
    public string FieldController
    {
        get => tadController;
        set => tadController = value;
    }

    public List<SingleAudioFeedback> AudioFeedback
    {
        get => audioFeedback;
        set => audioFeedback = value;
    }

    public bool IsLoopAndMoving
    {
        get => isLoopAndMoving;
        set => isLoopAndMoving = value;
    }

    public bool IsPlaying
    {
        get => isPlaying;
        set => isPlaying = value;
    }
    
    public Vector3 Centre
    {
        get => centre;
        set
        {
            audioFeedback[0].gameObject.transform.position = value;
            centre = value;
        }
    }

    public Vector2 SpacialVector
    {
        get => spacialVector;
        set => spacialVector = value;
    }

    public Vector2 Direction
    {
        get => direction;
        set => direction = value;
    }
    #endregion
}
