/*
 * On wake, writes preset float, int and bool values and fires a trigger on the Animator of the
 * same object. Any parameter whose name is left empty is skipped, and each kind sets at most one
 * parameter.
 */
using UnityEngine;

public class DefaultAnimatorParameter : MonoBehaviour
{
    [Header("Float")]
    [SerializeField] private string floatName;
    [SerializeField] private float floatValue;
    [Header("Int")]
    [SerializeField] private string intName;
    [SerializeField] private int intValue;
    [Header("Bool")]
    [SerializeField] private string boolName;
    [SerializeField] private bool boolValue;
    [Header("Trigger")]
    [SerializeField] private string triggerName;
    
    private Animator _animator;
    
    private void Awake()
    {
        // Needs an Animator on this object; without one, _animator is null and any named parameter
        // below fails.
        _animator = GetComponent<Animator>();
        if (!string.IsNullOrEmpty(floatName)) _animator.SetFloat(floatName, floatValue);
        if (!string.IsNullOrEmpty(intName)) _animator.SetInteger(intName, intValue);
        if (!string.IsNullOrEmpty(boolName)) _animator.SetBool(boolName, boolValue);
        if (!string.IsNullOrEmpty(triggerName)) _animator.SetTrigger(triggerName);
    }
}
