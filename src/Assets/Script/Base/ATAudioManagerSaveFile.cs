/*
 * Serializable record of a save-file name, an AudioManager, and a current and a default bool flag.
 */
using System;
using UnityEngine;

[Serializable]
public struct ATAudioManagerSaveFile
{
    public string nameSaveFile;
    public AudioManager audioManager;
    public bool value;
    public bool defaultValue;
}
