/*
 * Holds the settings for one audio source that follows the king on one axis. It gives the feedback
 * to play, the axis flag and the two clamp points. At Start it caches the feedback's transform,
 * which is the object the follow controller moves.
 */
using UnityEngine;
using MoreMountains.Feedbacks;

public class AudioFollowSource : MonoBehaviour
{
    #region Variables
    //CacheVariables
    private Transform _transformParent;

    //Visible Variables
    public MMFeedbacks audioFollowFeedback;
    /// <summary>
    /// True puts the source in the X list, false in the Y list. The choice is read once, in the
    /// controller's Awake.
    /// </summary>
    public bool isAxisX;
    public Transform minPoint;
    public Transform maxPoint;
    #endregion

    #region Properties and Encapsulation
    public Transform TransformParent
    {
        get { return _transformParent; }
        set { _transformParent = value; }
    }
    #endregion

    #region Functions
    void Start()
    {
        // TransformParent is null until this Start runs.
        _transformParent = audioFollowFeedback.transform;       
    }
    #endregion
}
