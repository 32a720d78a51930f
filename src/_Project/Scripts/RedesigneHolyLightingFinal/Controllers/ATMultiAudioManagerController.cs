/*
 * Picks which audio manager prefab to instantiate at Awake, based on saved values. Each entry
 * either is a default or passes when a save key exists and its loaded value equals the entry's
 * expected value. Regular mode instantiates the first passing entry. All-true mode needs every
 * entry to pass and otherwise falls back to the first default entry.
 */
using UnityEngine;
using NaughtyAttributes;
using System.Linq;

public class ATMultiAudioManagerController : MonoBehaviour
{
    public ATAudioManagerSaveFile[] audioManagerSaveFiles;
    public bool allTrue;

    private void Awake()
    {
        Action();
    }

    [Button("Button Test",EButtonEnableMode.Always)]
    void Action()
    {
        if (!allTrue)
        {
            // Default entries always pass, so a default placed before other entries wins
            // regardless of saves.
            RegularCheck();
        }
        else
        {
            AllTueCheck();
        }

    }

    void RegularCheck()
    {
        foreach (var audioManagerSaveFile in audioManagerSaveFiles)
        {
            if (CheckValue(audioManagerSaveFile))
            {
                // The loop stops after the first match, so at most one manager is created.
                Instantiate(audioManagerSaveFile.audioManager);
                break;
            }
        }
    }

    void AllTueCheck()
    {     
        // The candidate starts as the first non-default entry. It is kept only if every entry
        // passes.
        ATAudioManagerSaveFile currentAudioManagerSaveFile = audioManagerSaveFiles.FirstOrDefault(saveFile => !saveFile.defaultValue);

        foreach (var audioManagerSaveFile in audioManagerSaveFiles)
        {
            if (!CheckValue(audioManagerSaveFile))
            {
                // A single failing entry switches the choice to the first default entry.
                currentAudioManagerSaveFile = audioManagerSaveFiles.FirstOrDefault(saveFile => saveFile.defaultValue);
                break;
            }         
        }

        Instantiate(currentAudioManagerSaveFile.audioManager);
    }

    bool CheckValue(ATAudioManagerSaveFile audioManagerSaveFile)
    {
        // The load falls back to false when reading the key, and the result is compared with the
        // entry's expected value.
        if (audioManagerSaveFile.defaultValue || (ESAsync.KeyExists(audioManagerSaveFile.nameSaveFile) && ESAsync.Load(audioManagerSaveFile.nameSaveFile,false) == audioManagerSaveFile.value)) return true;
        return false;
    }
}
