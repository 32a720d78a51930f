/*
 * Shows the death count from the GameManager, and registers this object in KingVariables so other
 * code can update the text.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class DeathCounter : MonoBehaviour
{
    private Text _text;
    private void Awake()
    {
        // Registered in Awake so other objects can find it before any Start runs.
        KingVariables.DeathCounterGameObject = gameObject;
    }
    // Start is called before the first frame update
    void Start()
    {
        _text = GetComponent<Text>();

        UpdateCounter(PersistentSingleton<GameManager>.Instance.deathCount.ToString());
    }

    /// <summary>
    /// Relies on _text, which is set in Start, so it must not be called before Start.
    /// </summary>
    public void UpdateCounter(string deathText)
    {
        _text.text = deathText;
    }
}
