/*
 * Shows a how-to-play slide carousel driven by Rewired player 0, read only while the panel is
 * active. The right and left actions cycle _currentIndex through 0 to 2 with wraparound and show
 * only that slide. The pause action shows the current slide again, hides the panel and turns the
 * five in-game menu entries back on. HowToPlayMenu opens the panel with its feedbacks.
 */
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using UnityEngine;

public class HowToPlayController : MonoBehaviour
{
    /// <summary>
    /// These are Rewired action IDs and must match the actions set up in the input configuration.
    /// </summary>
    const int PauseActionId = 17;
    const int SelectRightActionId = 88;
    const int SelectLeftActionId = 89;

    public GameObject inGameContinue;
    public GameObject inGameOptions;
    public GameObject inGameHowToPlay;
    public GameObject inGameDifficulty;
    public GameObject inGameExit;

    public GameObject[] slides;

    [Header("Feedbacks")]
    public MMFeedbacks openFeedbacks;
    public MMFeedbacks changeWindowsFeedbacks;
    Rewired.Player player;
    int _currentIndex;

    private void Awake()
    {
        player = ReInput.players.GetPlayer(0);
    }
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if(player.GetButtonDown(PauseActionId))
        {
            EnableCurrentSlide();
            gameObject.SetActive(false);
            inGameContinue.SetActive(true);
            inGameOptions.SetActive(true);
            inGameHowToPlay.SetActive(true);
            inGameDifficulty.SetActive(true);
            inGameExit.SetActive(true);
        }
        else if(player.GetButtonDown(SelectRightActionId))
        {
            // The wrap is fixed at three slides whatever slides.Length is: 2 steps right to 0, and
            // 0 steps left to 2.
            _currentIndex = (_currentIndex + 1 == 3) ? 0 : _currentIndex + 1;
            EnableCurrentSlide();
        }
        else if (player.GetButtonDown(SelectLeftActionId))
        {
            _currentIndex = (_currentIndex - 1 == -1) ? 2 : _currentIndex - 1;
            EnableCurrentSlide();
        }
    }

    public void HowToPlayMenu()
    {
        gameObject.SetActive(true);
        openFeedbacks.Play(true);
    }

    public void EnableCurrentSlide()
    {
        for(int i=0; i < slides.Length; i++)
        {
            // Exactly one slide is active; any slide past index 2 is never shown.
            slides[i].SetActive(i == _currentIndex);
        }
        changeWindowsFeedbacks.Play(true);
    }

    private void OnDisable()
    {
        gameObject.SetActive(false);
    }
}
