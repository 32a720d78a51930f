/*
 * Shows the player's coin total and animates it toward the GameManager value whenever that value
 * changes. Update spots a difference and starts NewCoinsCoroutine. The coroutine waits until the
 * total stops changing, saves it through ESAsync, then counts the displayed number toward it.
 * While a change is still settling, Update writes the signed pending difference to a second label.
 * The _newCoins flag stops a second coroutine from starting during settling, and the coroutine
 * list lets a finishing run stop older ones still counting.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using TMPro;
using UnityEngine;

public class CurrencyHUD : MonoBehaviour
{
    [SerializeField]
    private TMP_Text currentCoinsText;
    [SerializeField]
    private TMP_Text newCoinsText;
    [SerializeField]
    private float newCoinsWaitTime = 1.5f;
    [SerializeField]
    private UISlider slider;
    [SerializeField]
    private int coinsPerSecond = 200;
    [SerializeField]
    private bool shopHUD;
    private int _currentCoins;
    private bool _newCoins;
    private void Start()
    {
        _currentCoins = GameManager.Instance.currentCoins;
        
        currentCoinsText.text = _currentCoins.ToString();
        newCoinsText.text = string.Empty;
    }

    private void Update()
    {
        // A non-shop instance freezes while shopping, so any change made there is picked up once
        // shopping ends.
        if(!shopHUD && GameManager.Instance.Shopping)
        {
            return;
        }
        
        if(!_newCoins && _currentCoins != GameManager.Instance.currentCoins)
        {
            // StartCoroutine runs the body up to its first yield, so _newCoins is already true
            // when the check below runs in this same frame.
            _newCoinsCoroutines.Add(StartCoroutine(NewCoinsCoroutine()));
        }

        if(!_newCoins)
        {
            return;
        }

        if(GameManager.Instance.currentCoins - _currentCoins > 0)
        {
            newCoinsText.text = "+" + (GameManager.Instance.currentCoins - _currentCoins);
        }
        else if(GameManager.Instance.currentCoins - _currentCoins < 0)
        {
            // The difference already carries its minus sign, so spending 50 shows " -50".
            newCoinsText.text = " " + (GameManager.Instance.currentCoins - _currentCoins);
        }
    }

    private List<Coroutine> _newCoinsCoroutines = new List<Coroutine>();
    private IEnumerator NewCoinsCoroutine()
    {
        _newCoins = true;

        int lastCurrentCoins;

        do
        {
            lastCurrentCoins = GameManager.Instance.currentCoins;
            
            if(!shopHUD)
            {
                slider.Show(newCoinsWaitTime + 1f);
            }
            
            ESAsync.Save("Currency.CurrentCoins", lastCurrentCoins);

            // Only a non-shop instance waits between samples, so a shop instance passes through
            // the loop once because the total cannot change within one frame.
            if(!shopHUD)
            {
                yield return new WaitForSeconds(newCoinsWaitTime);
            }
        }
        
        while(lastCurrentCoins != GameManager.Instance.currentCoins);

        _currentCoins = GameManager.Instance.currentCoins;
        _newCoins = false;
        
        var newCoinsTextCopy = newCoinsText;
        newCoinsText = Instantiate(newCoinsText, newCoinsText.transform.position, newCoinsText.transform.rotation, newCoinsText.transform.parent);
        newCoinsText.text = string.Empty;
        
        var initialCoins = int.Parse(currentCoinsText.text);
        // For example, going from 100 to 400 at 200 per second gives 1.5 s, which is then clamped
        // to between 0.1 and newCoinsWaitTime. A drop gives a negative value and so the 0.1
        // minimum.
        var duration = Mathf.Clamp((lastCurrentCoins - initialCoins) / (float)coinsPerSecond, 0.1f, newCoinsWaitTime);
        
        Destroy(newCoinsTextCopy.gameObject);
        
        // Every entry except the last, which is the most recently started, is stopped and removed,
        // so earlier runs stop counting over this one.
        foreach(var coroutine in _newCoinsCoroutines.GetRange(0, Mathf.Max(_newCoinsCoroutines.Count - 1, 0)))
        {
            StopCoroutine(coroutine);
        }
        
        _newCoinsCoroutines.RemoveRange(0, Mathf.Max(_newCoinsCoroutines.Count - 1, 0));
        
        if(!shopHUD)
        {
            slider.Show(duration + 5f);
        }
        
        for (float i = 0f; i <= 1f;)
        {
            currentCoinsText.text = ((int)Mathf.Lerp(initialCoins, lastCurrentCoins, i)).ToString();
            
            yield return null;
            
            i += Time.deltaTime / duration;
        }
        
        currentCoinsText.text = lastCurrentCoins.ToString();
    }
}
