/*
 * At Start, collects the Animators of the anim objects that are active at that moment. It then
 * loops forever: it waits a random time within randomTime (the slider allows 0 to 240 seconds) and
 * fires the TurnHead trigger on one of those Animators at random.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MachinistLookRandomScript : MonoBehaviour
{
    [SerializeField] private GameObject[] anim;
    [SerializeField, MinMaxSlider(0, 240)] private Vector2 randomTime;
    private List<Animator> activeAnims;

    private static readonly int TurnHead = Animator.StringToHash("TurnHead");
    

    private void Start()
    {
        activeAnims = new List<Animator>();

        foreach (var t in anim)
        {
            if (t.activeSelf)
                activeAnims.Add(t.GetComponent<Animator>());
        }
        
        StartCoroutine(randomLook());
    }

    private IEnumerator randomLook()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(randomTime.x, randomTime.y));
            // The integer overload of Random.Range excludes its upper bound, so the index runs
            // from 0 to Count minus 1.
            var randomIndex = Random.Range(0, activeAnims.Count);
            activeAnims[randomIndex].SetTrigger(TurnHead);
        }
    }
}
