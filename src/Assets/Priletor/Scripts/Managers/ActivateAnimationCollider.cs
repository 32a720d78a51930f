/*
 * Speeds up an animation through its "speed" float when the object named "The King" enters this
 * trigger. About one second later, if no collider has entered since, it slows the animation back
 * down in ten steps. The entered flag links the trigger to the coroutine: a new entry during that
 * second stops the slow-down from running. The transition flag keeps new speed-ups from starting
 * while a slow-down is under way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActivateAnimationCollider : MonoBehaviour
{
    private Animator _Animator;
    private bool entered;
    private bool transition;
    public float startspeed, animspeed;

    void Start()
    {
        _Animator = GetComponent<Animator>();
        _Animator.SetFloat("speed", startspeed);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // This is set for any collider, not only The King, so any entry cancels a pending
        // slow-down.
        entered = true;
        if (other.gameObject.name == "The King" & !transition){
            _Animator.SetFloat("speed", startspeed+animspeed);
            StartCoroutine("VanishSlowly");
            }
    }
    IEnumerator VanishSlowly(){
        WaitForSeconds wait = new WaitForSeconds(0.1f);
        WaitForSeconds wait2 = new WaitForSeconds(0.2f);
        // The flag is cleared here and checked after one second. Any trigger entry in between sets
        // it back and skips the ramp.
        entered = false;
        yield return new WaitForSeconds(1f);
        if(!entered)
        {
            transition = true;
            // For example, with startspeed 1 and animspeed 2 the steps come every 0.2 s and give
            // 2.8, 2.6 and so on down to 1.0.
            float gradientspeed= animspeed/10;
            int i=0;
            while (i<10){
                if (startspeed != 0)
                {
                yield return wait2;
                _Animator.SetFloat("speed", startspeed+animspeed-gradientspeed*(i+1));
                }
                else
                {
                    // When startspeed is 0, nine half-size steps every 0.1 s lower the speed to
                    // 0.55 × animspeed. The tenth step then polls up to 100 times, about 10 s, and
                    // sets the speed to 0 once the first child's rotation quaternion z is within
                    // ±0.002. If that never happens, the speed stays at the last value.
                    if (i != 9)
                    {
                        yield return wait;
                        _Animator.SetFloat("speed", startspeed+animspeed-gradientspeed/2*(i+1));
                    }
                    else 
                    {
                    for (int y = 0; y < 100; y++)
                        {  
                            yield return wait;
                            if (this.GetComponentInChildren<Transform>().GetChild(0).rotation.z < 0.002f && this.GetComponentInChildren<Transform>().GetChild(0).rotation.z > -0.002f)
                            {
                                _Animator.SetFloat("speed", 0);
                                break;
                            }
                        }
                            
                    }
                    
                }

                i++;
                
                }
                // One more 0.1 s wait before transition is cleared, which runs whether or not the
                // ramp ran.
                yield return wait;
            }transition = false;
        }

        
    
}
