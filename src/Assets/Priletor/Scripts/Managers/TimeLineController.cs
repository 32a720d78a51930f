/*
 * Plays PlayableDirectors from inspector lists. Play starts every director with its own asset.
 * PlayFromTimeLines plays one chosen timeline on the first director only.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class TimeLineController : MonoBehaviour
{
    #region Field

    [SerializeField] private List<PlayableDirector> _playableDirectors;

    [SerializeField] private List<TimelineAsset> _timelineAssets;

    #endregion

    #region Public Method

    public void Play()
    {
        foreach (PlayableDirector playableDirector in _playableDirectors)
        {
            playableDirector.Play();
        }
    }

    public void PlayFromTimeLines(int index)
    {
        print("ejecuto esto");
        
        TimelineAsset timelineAsset;

        // An index past the end is clamped to the last asset: with 3 assets, index 5 plays asset
        // 2. A negative index is not clamped, and an empty list has no last element.
        if (_timelineAssets.Count <= index)
        {
            timelineAsset = _timelineAssets[_timelineAssets.Count - 1];
            
            print(index);
            
            print(_timelineAssets.Count - 1);
        }
        else
        {
           timelineAsset = _timelineAssets[index];
        }
        
        _playableDirectors[0].Play(timelineAsset);
    }

    #endregion
}
