/*
 * Controls a boss room's exit door: it stays inactive while any object tagged Enemy exists, and
 * turns on after _timeLeftGoTo seconds once none remain, with an optional extra wait before the
 * check.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class ExitControllerBoss : MonoBehaviour
{
    [SerializeField] private GameObject _doorToNext;
    [SerializeField] private float _timeLeftGoTo;
    [SerializeField] private bool _activeTimeExtra;
    [SerializeField] private float _timeExtra;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // A new ActiveDoorTo run starts every frame, so many delayed door activations can be
        // waiting at the same time.
        StartCoroutine(ActiveDoorTo());
    }
    
    private IEnumerator WaitForTimeExtra(float timeExtra)
    {
        yield return new WaitForSeconds(timeExtra);
        _activeTimeExtra = false;
    }

    private IEnumerator WaitForDoorToNext(float timeLeft)
    {
        yield return new WaitForSeconds(timeLeft);
        _doorToNext.SetActive(true);
    }

    private IEnumerator ActiveDoorTo()
    {
        if(_activeTimeExtra)
            yield return StartCoroutine(WaitForTimeExtra(_timeExtra));
        
        if (GameObject.FindWithTag("Enemy"))
            _doorToNext.SetActive(false);
        else
            StartCoroutine(WaitForDoorToNext(_timeLeftGoTo));
    }
}
