/*
 * Plays the sibling MMFeedbacks only when the GameManager's current difficulty is in
 * availableDifficultyList. playOnEnable chooses whether that happens once at Start or each time
 * the object is enabled. With stopBeforePlay a running sequence is stopped first, and with
 * noPlayIfYetPlaying a running one is not restarted.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class FeebacksOnDifficulty : MonoBehaviour
{
    [SerializeField] private List<Difficulty> availableDifficultyList;

    [Header("Settings")] [SerializeField] private bool playOnEnable;
    [SerializeField] private bool noPlayIfYetPlaying;
    [SerializeField] private bool stopBeforePlay;

    private MMFeedbacks feedbacks;


    private bool CheckDifficulty =>
        PersistentSingleton<GameManager>.Instance &&
        availableDifficultyList.Contains(PersistentSingleton<GameManager>.Instance._difficulty);


    /// <summary>
    /// True when feedbacks exist and either repeat play is allowed or nothing is playing.
    /// </summary>
    private bool CheckStatus => feedbacks && (!noPlayIfYetPlaying || !feedbacks.IsPlaying);

    private bool CheckStop => stopBeforePlay && feedbacks && feedbacks.IsPlaying;

    private void Awake()
    {
        if (TryGetComponent(out MMFeedbacks mmFeedbacks))
            feedbacks = mmFeedbacks;
        else
            Debug.LogWarning($"{GetType()} => No Found MMFeedbacks");
    }

    private void Start()
    {
        if (!playOnEnable && CheckDifficulty)
        {
            if (CheckStop) feedbacks.StopFeedbacks();
            if (CheckStatus) feedbacks.PlayFeedbacks();
        }
    }

    private void Reset()
    {
        // In the editor, adds an MMFeedbacks when the object has none, so Awake finds one.
        if (!TryGetComponent(out feedbacks))
        {
            feedbacks = gameObject.AddComponent<MMFeedbacks>();
        }
    }


    private void OnEnable()
    {
        if (playOnEnable && CheckDifficulty)
        {
            if (CheckStop) feedbacks.StopFeedbacks();
            if (CheckStatus) feedbacks.PlayFeedbacks();
        }
    }
}
