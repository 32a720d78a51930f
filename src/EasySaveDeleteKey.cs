/*
 * Deletes a save key, but only if it exists.
 */
using UnityEngine;

public class EasySaveDeleteKey : MonoBehaviour
{
    public void DeleteKey(string keyName)
    {
        if (ESAsync.KeyExists(keyName))
        {
            ESAsync.DeleteKey(keyName);
        }
    }
}
