using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Rewired;
using TMPro;
using UnityEngine;

public class SkipSceneController : MonoBehaviour
{
    private const int UISubmitActionId = 26;

    private int playerID;
    private Player player;

    [SerializeField] public float timeToSkip;
    [SerializeField] public float timePressed;
    [SerializeField] public string sceneName;
    public bool changeScene = true;
    [SerializeField] public bool changeSceneAfterTime;
    [SerializeField] public bool stopMusic;
    [SerializeField] public bool stopAmbient;

    private void Start()
    {
        player = ReInput.players.GetPlayer(playerID);

        if (changeSceneAfterTime)
        {
            StartCoroutine("GoSceneCoroutine");
        }
    }

    private void Update()
    {
        if (player.GetButtonTimedPress(UISubmitActionId, timePressed) && changeScene)
        {
            GoScene();
            changeScene = false;
        }
    }
    
    public void GoScene()
    {
        if (stopMusic)
            StartCoroutine(SoundManager.Instance.StopBackgroundMusic(true));
        if (stopAmbient)
            StartCoroutine(SoundManager.Instance.StopAmbients(true));

        Singleton<LevelManager>.Instance.GotoLevel(sceneName);
    }
    
    IEnumerator GoSceneCoroutine()
    {
        yield return new WaitForSeconds(timeToSkip);
        Singleton<LevelManager>.Instance.GotoLevel(sceneName);    
    }

}
