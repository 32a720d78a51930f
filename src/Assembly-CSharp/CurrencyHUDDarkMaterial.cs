/*
 * Mirrors the coin counter for the dark material total. Update compares a cached value with
 * GameManager.darkMaterials and starts a coroutine on the first difference. The coroutine samples
 * repeatedly until the value holds still for one wait, saves it through ESAsync under its own key,
 * then lerps the displayed text from its old number to the new one. Until sampling ends, Update
 * writes the pending signed difference to a separate label. The flag and coroutine list coordinate
 * overlapping changes.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using TMPro;
using UnityEngine;

public class CurrencyHUDDarkMaterial : MonoBehaviour
{
    [SerializeField]
    private TMP_Text currentDarkMaterialText;
    [SerializeField]
    private TMP_Text newDarkMaterialText;
    [SerializeField]
    private float newDarkMaterialWaitTime = 1.5f;
    [SerializeField]
    private UISlider slider;
    [SerializeField]
    private int darkMaterialPerSecond = 200;
    [SerializeField]
    private bool shopHUD;
    
    private int _currentDarkMaterial;
    private bool _newDarkMaterial;
    
    private void Start()
    {
        _currentDarkMaterial = GameManager.Instance.darkMaterials;
        currentDarkMaterialText.text = _currentDarkMaterial.ToString();
        newDarkMaterialText.text = string.Empty;
    }

    private void Update()
    {
        // While shopping, only the instance marked shopHUD keeps tracking changes.
        if(!shopHUD && GameManager.Instance.Shopping)
        {
            return;
        }
        
        if(!_newDarkMaterial && _currentDarkMaterial != GameManager.Instance.darkMaterials)
        {
            // _newDarkMaterial is set synchronously inside the coroutine, so only one settling run
            // starts per change.
            _newDarkMaterialCoroutines.Add(StartCoroutine(NewDarkMaterialCoroutine()));
        }

        if(!_newDarkMaterial)
        {
            return;
        }

        if(GameManager.Instance.darkMaterials - _currentDarkMaterial > 0)
        {
            newDarkMaterialText.text = "+" + (GameManager.Instance.darkMaterials - _currentDarkMaterial);
        }
        
        else if(GameManager.Instance.darkMaterials - _currentDarkMaterial < 0)
        {
            // A negative difference prints with its own minus after a space, for example " -20".
            newDarkMaterialText.text = " " + (GameManager.Instance.darkMaterials - _currentDarkMaterial);
        }
    }

    private List<Coroutine> _newDarkMaterialCoroutines = new List<Coroutine>();
    private IEnumerator NewDarkMaterialCoroutine()
    {
        _newDarkMaterial = true;

        int lastCurrentDarkMaterial;

        // The value is resampled after each wait, so a stream of pickups extends the settling
        // phase until a full wait passes with no change.
        do
        {
            lastCurrentDarkMaterial = GameManager.Instance.darkMaterials;
            
            if(!shopHUD)
            {
                slider.Show(newDarkMaterialWaitTime + 1f);
            }
            
            ESAsync.Save("Currency.CurrentDarkMaterial", lastCurrentDarkMaterial);

            if(!shopHUD)
            {
                yield return new WaitForSeconds(newDarkMaterialWaitTime);
            }
        }
        
        while(lastCurrentDarkMaterial != GameManager.Instance.darkMaterials);

        _currentDarkMaterial = GameManager.Instance.darkMaterials;
        _newDarkMaterial = false;
        
        var newDarkMaterialTextCopy = newDarkMaterialText;
        // The old delta label is destroyed and replaced by a clone at the same position and
        // parent, which clears the label before the count-up starts.
        newDarkMaterialText = Instantiate(newDarkMaterialText, newDarkMaterialText.transform.position, newDarkMaterialText.transform.rotation, newDarkMaterialText.transform.parent);
        newDarkMaterialText.text = string.Empty;
        
        // The starting number is read back from the displayed text, so an interrupted count-up
        // resumes from whatever value it last showed.
        var initialDarkMaterial = int.Parse(currentDarkMaterialText.text);
        // Example: 50 gained at 200 per second gives 0.25 s. The clamp keeps the result between
        // 0.1 and newDarkMaterialWaitTime.
        var duration = Mathf.Clamp((lastCurrentDarkMaterial - initialDarkMaterial) / (float)darkMaterialPerSecond, 0.1f, newDarkMaterialWaitTime);
        
        Destroy(newDarkMaterialTextCopy.gameObject);
        
        foreach(var coroutine in _newDarkMaterialCoroutines.GetRange(0, Mathf.Max(_newDarkMaterialCoroutines.Count - 1, 0)))
        {
            StopCoroutine(coroutine);
        }
        
        // The list keeps only the newest coroutine after this cleanup.
        _newDarkMaterialCoroutines.RemoveRange(0, Mathf.Max(_newDarkMaterialCoroutines.Count - 1, 0));
        
        if(!shopHUD)
        {
            slider.Show(duration + 5f);
        }
        
        // i advances by the frame time divided by duration, so the loop spans about duration
        // seconds. The exact target is written afterwards because the last lerp step may fall
        // short.
        for (float i = 0f; i <= 1f;)
        {
            currentDarkMaterialText.text = ((int)Mathf.Lerp(initialDarkMaterial, lastCurrentDarkMaterial, i)).ToString();
            
            yield return null;
            
            i += Time.deltaTime / duration;
        }
        
        currentDarkMaterialText.text = lastCurrentDarkMaterial.ToString();
    }
}
