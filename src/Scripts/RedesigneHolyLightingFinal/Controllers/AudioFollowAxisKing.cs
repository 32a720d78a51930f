/*
 * Moves audio sources along one axis so that they track the king's position, clamped between each
 * source's min and max points. Awake sorts the sources into X and Y lists. PlayAudioFollowSources
 * starts every source's feedback and a coroutine. While IsActive stays true, the coroutine reads
 * the king's position every checkTime seconds and tweens each source toward it. _isWorking stops a
 * second coroutine from starting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.CorgiEngine;
using DG.Tweening;

public class AudioFollowAxisKing : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField] [Range(0.0f, 1f)] private float checkTime = 0.25f;
    [Header("Settings")]
    [SerializeField] private bool playOnStart;
    [Header("Sources")]
    [SerializeField] private List<AudioFollowSource> audioFollowSources = new List<AudioFollowSource>();
    #endregion
    /// <summary>
    /// These lists are filled once in Awake, so changes to isAxisX made later are not picked up.
    /// </summary>
    List<AudioFollowSource> _axisXAudioFollowSources = new List<AudioFollowSource>();
    List<AudioFollowSource> _axisYAudioFollowSources = new List<AudioFollowSource>();
    #region Encapsulation
    bool _isWorking;
    bool _isActive = true;
    #endregion

    #region Propeties Encapsulated
    public bool IsActive { get => _isActive; set => _isActive = value; }
    #endregion

    #region Functions
    #region Game Object cycle
    void Awake()
    {
        //Init Initialize AudioFollowSources
        audioFollowSources.ForEach(delegate (AudioFollowSource audioFollowSource)
        {
            if (audioFollowSource.isAxisX)
                _axisXAudioFollowSources.Add(audioFollowSource);
            else
                _axisYAudioFollowSources.Add(audioFollowSource);
        });
    }

    void Start()
    {            
        if (playOnStart) PlayAudioFollowSources(); //Initialize Follow on start             
    }
    #endregion

    #region audio Handel
    /// <summary>
    /// Both flags must allow it. Setting IsActive to false ends the loop, and _isWorking is cleared
    /// when it exits, so play can then be called again.
    /// </summary>
    public void PlayAudioFollowSources()
    {
        //Conditions
        if (_isActive & !_isWorking)
        {
            //Play All Audio Source
            audioFollowSources.ForEach(delegate (AudioFollowSource source)
            {
                source.audioFollowFeedback?.PlayFeedbacks();
            });

            //Initialize AudioFollowSource Method
            StartCoroutine(UpdatePosition());
        }
    }

    /// <summary>
    /// Only the feedbacks are stopped here. The follow loop keeps moving the sources until IsActive
    /// is false.
    /// </summary>
    public void StopAudioFollowSources()
    {       
        //Stop on Index FollowAudioSource
        audioFollowSources.ForEach(delegate (AudioFollowSource source)
        {
            source.audioFollowFeedback?.StopFeedbacks();
        });        
    }
    #endregion

    #region Update
    /// <summary>
    /// Update AudioFollowSource to updateValuesPosition
    /// </summary>
    IEnumerator UpdatePosition()
    {
        //Check for not initialize again, and can be stop too
        _isWorking = true;

        //Optimisation to not play all frame
        yield return new WaitForFixedUpdate();

        //Updater position if AudioFollowSystem is activate
        while (_isActive)
        {
            //Find King Position
            Vector3 kingPosition = KingVariables._theKing.GetComponent<Transform>().transform.position;
            
            //MoveToX
            _axisXAudioFollowSources.ForEach(delegate (AudioFollowSource source)
            {
                Vector3 destinedPoint;
                
                // The target is clamped to the range of the two points. With min x 0, max x 10 and
                // the king at x 12, the target x is 10. With the king at x 4, it is 4. The
                // source's own y is kept and z is forced to 0.
                if (kingPosition.x > source.minPoint.position.x && kingPosition.x < source.maxPoint.position.x)
                {
                    destinedPoint = new Vector3(kingPosition.x, source.TransformParent.position.y, 0);//change in 2D
                }
                else
                {
                    destinedPoint = kingPosition.x < source.minPoint.position.x ?
                        new Vector3(source.minPoint.position.x, source.TransformParent.position.y, 0) :
                        new Vector3(source.maxPoint.position.x, source.TransformParent.position.y, 0);
                }


                // Moves of 0.5 units or less are ignored, so small changes in the king's position
                // do not start a new tween on every check.
                if (Math.Abs(destinedPoint.x - source.TransformParent.transform.position.x) > 0.5f)
                {
                    // The tween lasts checkTime seconds, matching the wait between checks, so each
                    // move takes about one check interval.
                    source.TransformParent.DOMove(destinedPoint, checkTime);
                }
            });           
            
            //MoveToY
            _axisYAudioFollowSources.ForEach(delegate (AudioFollowSource source)
            {
                Vector3 destinedPoint;
                // This is the same clamp on the y axis. The source keeps its x and takes the
                // king's y, clamped between the y values of the min and max points.
                if (kingPosition.y > source.minPoint.position.y && kingPosition.y < source.maxPoint.position.y)
                {
                    destinedPoint = new Vector3(source.TransformParent.position.x, kingPosition.y, 0);//change in 2D
                }
                else
                {
                    destinedPoint = kingPosition.y < source.minPoint.position.y ?
                        new Vector3(source.TransformParent.position.x, source.minPoint.position.y, 0) :
                        new Vector3(source.TransformParent.position.x, source.maxPoint.position.y, 0);
                }

                if (Math.Abs(destinedPoint.y - source.TransformParent.transform.position.y) > 0.5f)
                {
                    source.TransformParent.DOMove(destinedPoint, checkTime);
                }
            });

            //spam check dely activation
            yield return new WaitForSeconds(checkTime);
        }

        // This runs only after IsActive has turned false and the loop has exited.
        _isWorking = false; //yield nothing return he should stop here
    }
    #endregion
    #endregion
}
