/*
 * Per-clip audio settings: a clip, a volume limited to 0–1 in the Inspector, and four flags that
 * default to true.
 */
using UnityEngine;

[System.Serializable]
public class Audio
{
    public AudioClip clip;
    /// <summary>
    /// Range only limits the Inspector slider; code can still assign values outside 0–1.
    /// </summary>
    [Range(0, 1)] public float volume = 1;

    [SerializeField] public bool stoppable = true;
    [SerializeField] public bool pausable = true;
    [SerializeField] public bool mutable = true;
    [SerializeField] public bool scalable = true;
}
