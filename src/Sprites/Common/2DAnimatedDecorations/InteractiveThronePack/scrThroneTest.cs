using UnityEngine;

public class scrThroneTest : MonoBehaviour
{
    Animator animator;
    void Start()
    {
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only one key counts per frame, with priority I, then O, then P. Values 0 to 2 go to the
        // same "status" parameter.
        if (Input.GetKeyDown(KeyCode.I)){
            animator.SetInteger("status", 0);
        }else if (Input.GetKeyDown(KeyCode.O)){
            
            animator.SetInteger("status", 1);
        }else if (Input.GetKeyDown(KeyCode.P)){
            
            animator.SetInteger("status", 2);
        }
    }
}
