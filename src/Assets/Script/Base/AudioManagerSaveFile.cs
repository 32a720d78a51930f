/*
 * Serializable pairing of a save-file name with an AudioManager reference, with no flags.
 */
using System;
using UnityEngine;

[Serializable]
public struct AudioManagerSaveFile
{
        public string NameSaveFile;           
        public AudioManager AudioManager;

}
