/*
 * Blinks the sprite in a loop: it stays hidden for 4 seconds, then shows for 0.5 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;

public class HelpScript : MonoBehaviour
{
    private SpriteRenderer sprite;

    private bool running;

    // Start is called before the first frame update
    private void Start()
    {
        sprite = gameObject.GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    private void Update()
    {
        // Starts a coroutine every frame. The running flag makes all but one end at once, so only
        // one cycle runs at a time.
        StartCoroutine(pop());
    }

    private IEnumerator pop()
    {
        if (!running)
        {
            running = true;
            sprite.enabled = false;
            yield return new WaitForSeconds(4f);
            sprite.enabled = true;
            yield return new WaitForSeconds(0.5f);
            running = false;
        }
    }
}
