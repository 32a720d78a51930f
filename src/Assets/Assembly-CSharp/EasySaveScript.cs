/*
 * At Awake, reads a saved bool keyed by this object's name and the active scene's name, then
 * applies it. With activate set, the saved value decides whether the object stays active;
 * otherwise the configured bool and int parameters are pushed to every listed Animator. Next it
 * fires onKeySaved plus onKeyTrue or onKeyFalse, or else onKeyUnsaved. Last come the inputVariable
 * rules, which can deactivate the object or push the same animator parameters, depending on
 * whether another key exists or holds false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System;
using MoreMountains.Tools;
using Object = UnityEngine.Object;

public class EasySaveScript : MonoBehaviour
{
    public bool activate = true;
    
    [ReadOnly]
    public string parameterName;
    
    [Header("Animator Settings")]
    public Animator[] animator;
    
    [Header("Bool")]
    public bool setBool; 
    public string paramBool;
    public bool valueBool;
    
    [Header("Int")]
    public bool setInt; 
    public string paramInt;
    public int valueInt;

    [Header("Variable Settings")]
    public string inputVariable;
    public bool disableIfExistsInputVariable;
    public bool disableIfDoesntExistsInputVariable;

    public bool changeAnimatorIfInputVariable;
    public bool changeAnimatorIfInputVariableIsFalse;
    
    [Header("Events")]
    [SerializeField]
    UnityEvent 
        onKeyUnsaved = null, 
        onKeySaved = null,
        onKeyTrue = null,
        onKeyFalse = null;
    
    void Awake()
    {
        // The name and scene are joined with nothing between them: "Door" in scene "Forest" gives
        // "DoorForest". Two objects with the same name in one scene therefore share a key.
        parameterName = name + SceneManager.GetActiveScene().name;
        var keyExists = ESAsync.KeyExists(parameterName);

        var keyValue = false;
        if (keyExists)
        {
            keyValue = ESAsync.Load(parameterName, false);
        }
        
        // The non-short-circuit & evaluates both sides, but with bools it gives the same result as
        // &&.
        if (activate & keyExists)
        {
            gameObject.SetActive(keyValue);
        }
        else if (!activate & keyExists && animator != null)
        {
            if (setBool)
            {
                foreach(Animator anim in animator)
                {
                    anim.SetBool(paramBool, valueBool);
                }
            }
            if (setInt)
            {
                foreach(Animator anim in animator)
                {
                    anim.SetInteger(paramInt, valueInt);
                }
            }    
        }
        
        // The events fire after the activation step, including when SetActive(false) was just
        // called, because the method keeps running.
        if (keyExists)
        {
            onKeySaved.Invoke();
            
            if (keyValue)
                onKeyTrue.Invoke();
            else
                onKeyFalse.Invoke();
        }
        else
        {
            onKeyUnsaved.Invoke();
        }
        
        // InputVariable
        if (disableIfExistsInputVariable && ESAsync.KeyExists(inputVariable))
        {
            gameObject.SetActive(false);
        }
        
        if (disableIfDoesntExistsInputVariable && !ESAsync.KeyExists(inputVariable))
        {
            gameObject.SetActive(false);
        }
        
        if (changeAnimatorIfInputVariable
            && 
            animator != null
            && ESAsync.KeyExists(inputVariable))
        {
            if (setBool)
            {
                foreach(Animator anim in animator)
                {
                    anim.SetBool(paramBool, valueBool);
                }
            }
            if (setInt)
            {
                foreach(Animator anim in animator)
                {
                    anim.SetInteger(paramInt, valueInt);
                }
            }
        }
        
        // The fallback of true means a missing inputVariable key does not trigger this branch;
        // only a saved false does.
        if (changeAnimatorIfInputVariableIsFalse
            && 
            animator != null
            && !ESAsync.Load(inputVariable, true))
        {
            if (setBool)
            {
                foreach(Animator anim in animator)
                {
                    anim.SetBool(paramBool, valueBool);
                }
            }
            if (setInt)
            {
                foreach(Animator anim in animator)
                {
                    anim.SetInteger(paramInt, valueInt);
                }
            }
        }
    }
}
