/*
 * Scrolls a RectTransform upward each frame until its world y reaches yMax, then plays the finish
 * feedbacks once. The base speed is scrollSpd, ten times that while the interact button is held,
 * and eased in or out along smoothCurve as active is set or cleared. On the way up, the altar
 * objects are switched on at even steps of the height.
 */
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class ScrCanvasScroll : MonoBehaviour
{
    private const int InteractAction = 5;

    [SerializeField] private float yMax = 14524.75f;
    private RectTransform scrollPos;
    [SerializeField] private float scrollSpd;
    private float scrollSpdAux;
    private float auxScroll;
    [SerializeField] private bool active;
    [SerializeField] private AnimationCurve smoothCurve;
    private float curveTimer;
    private bool finished = false;

    [SerializeField] private MMFeedbacks finishFeedbacks;
    [SerializeField] private GameObject[] altarFeedbacks;

    int playerID = 0;
    private Player _player;

    void Start()
    {
        _player = ReInput.players.GetPlayer(playerID);
        scrollPos = GetComponent<RectTransform>();
    }

    void Update()
    {
        if (!finished)
        {
            if (_player.GetButtonDown(InteractAction))
            {
                scrollSpdAux = scrollSpd * 10;
            }
            else if (_player.GetButtonUp(InteractAction))
            {
                scrollSpdAux = scrollSpd;
            }

            if (transform.position.y < yMax)
            {
                for (int i = 0; i < altarFeedbacks.Length; i++)
                {
                    // Example: with yMax 14524.75 and four altars, they switch on past about 2905,
                    // 5810, 8715 and 11620.
                    if (!altarFeedbacks[i].activeSelf && transform.position.y > (i + 1) * (yMax / (altarFeedbacks.Length + 1)))
                    {
                        altarFeedbacks[i].SetActive(true);
                    }
                }

                // curveTimer rises from 0 to 1 while active and falls back while not; during
                // easing, the curve value times the base speed replaces any held-button boost.
                if (active && curveTimer < 1)
                {
                    scrollSpdAux = smoothCurve.Evaluate(curveTimer) * scrollSpd;
                    curveTimer += Time.deltaTime;
                }
                else if (!active && curveTimer > 0)
                {
                    scrollSpdAux = smoothCurve.Evaluate(curveTimer) * scrollSpd;
                    curveTimer -= Time.deltaTime;
                }

                if (!Mathf.Approximately(scrollSpd, 0))
                {
                    // auxScroll accumulates the offset, and the anchored position is set from it
                    // rather than from the current position.
                    auxScroll += scrollSpdAux * Time.deltaTime;
                    scrollPos.anchoredPosition = new Vector3(0, auxScroll, 0);
                }
            }
            else
            {
                finished = true;
                Finish();
            }
        }
    }

    private void Finish()
    {
        finishFeedbacks?.PlayFeedbacks();
    }
}
