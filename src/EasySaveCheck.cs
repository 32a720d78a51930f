/*
 * Destroys this object in Awake if any of the listed save keys already exists.
 */
using UnityEngine;

public class EasySaveCheck : MonoBehaviour
{
    [SerializeField] private string[] _parameterName;
    void Awake()
    {
        foreach (string parameter in _parameterName)
        { 
            if(ESAsync.KeyExists(parameter))
            {
                print("hey que he llegado hasta aqui");
                // Destroy is carried out at the end of the frame, so the loop goes on checking the
                // remaining keys.
                Destroy(gameObject);
            }

        }
    }
}
