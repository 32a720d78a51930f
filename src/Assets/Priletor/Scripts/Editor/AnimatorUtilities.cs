/*
 * Extension methods that set an Animator parameter and return a coroutine that waits about as long
 * as an animation state lasts. Each overload sets a bool, trigger, int or float by hash or by
 * name, waits one frame, then waits for the length of a state on the given layer. The plain
 * variants read the current state and the "Next" variants read the state being transitioned to.
 * The result does nothing until it is passed to StartCoroutine or yielded from another coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AnimatorUtilities
    {
    
        //Bool
        public static IEnumerator SetBoolAndWait(this Animator animator, int layer, int parameterHash, bool value)
        {
            // Hash overloads take a value from Animator.StringToHash, which skips the string
            // lookup that the name overloads do.
            animator.SetBool(parameterHash, value);
            // Waiting one frame lets the animator update with the new parameter, so the state info
            // read next can reflect the transition it started.
            yield return null;
            // The length is read once, after that frame. WaitForSeconds runs on scaled time, so a
            // Time.timeScale of 0.5 doubles the real wait.
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(layer).length);
        }
        public static IEnumerator SetBoolAndWait(this Animator animator, int layer, string parameter, bool value)
        {
            animator.SetBool(parameter, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(layer).length);
        }
    
        /// <summary>
        /// Same as SetBoolAndWait, but waits for the length of the next state, which describes the
        /// transition target only while a transition is in progress.
        /// </summary>
        public static IEnumerator SetBoolAndWaitNext(this Animator animator, int layer, int parameterHash, bool value)
        {
            animator.SetBool(parameterHash, value);
            yield return null;
            // If the animator is not in a transition when this line runs, the length comes from
            // whatever GetNextAnimatorStateInfo reports at that moment, not from the target state.
            yield return new WaitForSeconds(animator.GetNextAnimatorStateInfo(layer).length);
        }
    
        public static IEnumerator SetBoolAndWaitNext(this Animator animator, int layer, string parameter, bool value)
        {
            animator.SetBool(parameter, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetNextAnimatorStateInfo(layer).length);
        }
    
    
        //Trigger
        public static IEnumerator SetTriggerAndWait(this Animator animator, int layer, int parameterHash)
        {
            // Triggers carry no value, so only the layer and parameter are needed. The wait
            // follows the same one-frame-then-length pattern as the bool overloads.
            animator.SetTrigger(parameterHash);
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(layer).length);
        }
    
        public static IEnumerator SetTriggerAndWait(this Animator animator, int layer, string parameter)
        {
            animator.SetTrigger(parameter);
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(layer).length);
        }
    
        /// <summary>
        /// Waits on the next state's length, which fits triggers that start a transition into the
        /// animation being waited on.
        /// </summary>
        public static IEnumerator SetTriggerAndWaitNext(this Animator animator, int layer, int parameterHash)
        {
            animator.SetTrigger(parameterHash);
            yield return null;
            yield return new WaitForSeconds(animator.GetNextAnimatorStateInfo(layer).length);
        }
    
        public static IEnumerator SetTriggerAndWaitNext(this Animator animator, int layer, string parameter)
        {
            animator.SetTrigger(parameter);
            yield return null;
            yield return new WaitForSeconds(animator.GetNextAnimatorStateInfo(layer).length);
        }
    
    
        //Int
        public static IEnumerator SetIntAndWait(this Animator animator, int layer, int parameterHash, int value)
        {
            // Int and float overloads mirror the bool ones exactly and differ only in the Animator
            // setter they call.
            animator.SetInteger(parameterHash, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(layer).length);
        }
        public static IEnumerator SetIntAndWait(this Animator animator, int layer, string parameter, int value)
        {
            animator.SetInteger(parameter, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(layer).length);
        }
    
        public static IEnumerator SetIntAndWaitNext(this Animator animator, int layer, int parameterHash, int value)
        {
            animator.SetInteger(parameterHash, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetNextAnimatorStateInfo(layer).length);
        }
    
        public static IEnumerator SetIntAndWaitNext(this Animator animator, int layer, string parameter, int value)
        {
            animator.SetInteger(parameter, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetNextAnimatorStateInfo(layer).length);
        }
    
    
        //Float
        public static IEnumerator SetFloatAndWait(this Animator animator, int layer, int parameterHash, float value)
        {
            // With a float parameter that drives a blend tree, the waited length is the length of
            // the state that holds the tree.
            animator.SetFloat(parameterHash, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(layer).length);
        }
        public static IEnumerator SetFloatAndWait(this Animator animator, int layer, string parameter, float value)
        {
            animator.SetFloat(parameter, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(layer).length);
        }
    
        public static IEnumerator SetFloatAndWaitNext(this Animator animator, int layer, int parameterHash, float value)
        {
            animator.SetFloat(parameterHash, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetNextAnimatorStateInfo(layer).length);
        }
    
        public static IEnumerator SetFloatAndWaitNext(this Animator animator, int layer, string parameter, float value)
        {
            animator.SetFloat(parameter, value);
            yield return null;
            yield return new WaitForSeconds(animator.GetNextAnimatorStateInfo(layer).length);
        }
    }
