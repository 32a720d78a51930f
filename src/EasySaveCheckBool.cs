/*
 * Deactivates this object when the saved bool matches disableIfTrue. A missing key counts as
 * false.
 */
using UnityEngine;

public class EasySaveCheckBool : MonoBehaviour
{
    [SerializeField] private bool disableIfTrue = true;
    [SerializeField] private string variableName;


    void Awake()
    { 
        if(ESAsync.Load<bool>(variableName, false) && disableIfTrue)
        {
            gameObject.SetActive(false);
            return;
        }
              
        // With disableIfTrue off and the key missing, the loaded value is false, so the object is
        // deactivated.
        if(!ESAsync.Load<bool>(variableName, false) && !disableIfTrue)
        {
            gameObject.SetActive(false);
            return;
        }
    }
}
