/*
 * Raises startEvents when the video starts playing and endEvents when it stops after moving past
 * time zero, and repeats this for as long as the component exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

public class VideoPlayerController : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;

    [Header("Feedbacks")]
    [SerializeField] private UnityEvent startEvents;
    [SerializeField] private UnityEvent endEvents;

    private IEnumerator Start()
    {
        while (this)
        {
            yield return new WaitUntil(() => videoPlayer.isPlaying);
            startEvents?.Invoke();
        
            yield return new WaitUntil(() => !videoPlayer.isPlaying && videoPlayer.time > 0);
            endEvents?.Invoke();
        }
    }
}
