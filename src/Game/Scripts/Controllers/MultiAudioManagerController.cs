/*
 * Instantiates the AudioManager of the first entry whose saved flag loads true or whose save name
 * is empty, then stops, so at most one is created.
 */
using UnityEngine;

public class MultiAudioManagerController : MonoBehaviour
{
    public AudioManagerSaveFile[] audioManagerSaveFiles;

    void Awake()
    {
        foreach( AudioManagerSaveFile audioManagerSaveFile in audioManagerSaveFiles)
        {
            if (ESAsync.Load<bool>(audioManagerSaveFile.NameSaveFile, false) 
                || audioManagerSaveFile.NameSaveFile.Equals(""))
            {
                Instantiate(audioManagerSaveFile.AudioManager);
                return;
            }
        }
    }
}
