/*
 * Tracks two currencies: whole dark matter and the pebbles that build toward it. It also animates
 * a UI slider toward each pebble gain. AddDarkMatterPebble raises both the real pebble total and a
 * pending counter. Update converts full batches of pebbles into dark matter. Whenever the counter
 * is positive, Update also starts a coroutine that moves the slider one step per frame, spending
 * the counter, until the counter runs out or the slider fills.
 */
using System.Collections;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DarkMatterController : MonoBehaviour
{
    [ReadOnly] public float darkMatter;
    [ReadOnly] public float darkMatterPebble;

    private Slider _slider;
    private TextMeshProUGUI text;

    private bool checking;

    /// <summary>
    /// Pebbles needed for the next dark matter. After each conversion it grows by 20% and is
    /// floored, e.g. 50, 60, 72, 86.
    /// </summary>
    public float pebblesPerDarkMatter = 50;

    /// <summary>
    /// Pebble gains still waiting to be shown on the slider. The Set methods leave it untouched, so
    /// they change totals without animating.
    /// </summary>
    [ReadOnly] public float darkMatterCounter;
    
    private bool darkMatterAdquired;

    void Start()
    {
        _slider = KingVariables._darkMatterSlider;
        if (_slider)
        {
            _slider.maxValue = pebblesPerDarkMatter;
            _slider.value = darkMatterPebble;
            text = _slider.GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    void Update()
    {
        // Only one batch converts per frame, so a gain that crosses several thresholds converts
        // over consecutive frames.
        if (darkMatterPebble >= pebblesPerDarkMatter)
        {
            darkMatterPebble -= pebblesPerDarkMatter;
            darkMatter += 1;
            pebblesPerDarkMatter = Mathf.FloorToInt(pebblesPerDarkMatter * 1.2f);
        }

        if (darkMatterCounter > 0)
        {
            // Started every frame while the counter is positive. The checking flag makes extra
            // starts exit at once, so only one animation runs.
            StartCoroutine(CheckDarkMatter());
        }
    }

    IEnumerator CheckDarkMatter()
    {
        if (checking)
            yield break;
        checking = true;

        for (int i = (int)_slider.value; i < _slider.maxValue; i++)
        {
            if (darkMatterCounter <= 0)
                break;
            
            // Waiting zero seconds resumes on a later frame, so the slider climbs about one unit
            // per frame.
            yield return new WaitForSeconds(0);
            
            _slider.value += 1;
            darkMatterCounter--;
            text.text = _slider.value + " / " + pebblesPerDarkMatter;
        }

        // A full slider starts over at zero with the current threshold as its new maximum. Any
        // counter left over fills it on later runs.
        if ((int)_slider.value == _slider.maxValue)
        {
            _slider.value = 0;
            _slider.maxValue = pebblesPerDarkMatter;
            text.text = "0/" + pebblesPerDarkMatter;
        }

        checking = false;
    }

    public void AddDarkMatter(float add)
    {
        darkMatter += add;
    }

    public void AddDarkMatterPebble(float add)
    {
        darkMatterPebble += add;
        darkMatterCounter += add;
    }

    public float GetDarkMatter()
    {
        return darkMatter;
    }

    public float GetDarkMatterPebbles()
    {
        return darkMatterPebble;
    }

    public void SetDarkMatter(float newDarkMatter)
    {
        darkMatter = newDarkMatter;
    }
    
    public void SetDarkMatterPebbles(float newDarkMatterPebbles)
    {
        darkMatterPebble = newDarkMatterPebbles;
    }
}
