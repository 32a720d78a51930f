/*
 * Connects one TMP_Text to the localization system through ILocalizable. It exposes the text, its
 * hierarchy path and a stable key, accepts a standard text, and on each language change replaces
 * the text with the localized string for that key. Reset, which runs when the component is added
 * in the editor, removes duplicates and components without a TMP_Text, and generates the key. The
 * ignore flag blocks both ways of writing the text.
 */
using Fungus;
using FluffyUnderware.DevTools.Extensions;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class TMProLocalizable : MonoBehaviour, ILocalizable
{
    [SerializeField, ReadOnly] private string fileKey;
    [SerializeField] private TMP_Text tmpText;
    [SerializeField] private bool ignore = false;


    private void Awake()
    {
        // Subscribed here and removed in OnDestroy, so a destroyed component gets no callbacks.
        Localization.OnLanguageChange += LocalizationOnOnLanguageChange;
        tmpText = GetComponent<TMP_Text>();
    }

    private void Reset()
    {
        TMProLocalizable[] localizables = GetComponents<TMProLocalizable>();
        if (localizables.Length > 1 || !TryGetComponent(out tmpText))
        {
            DestroyImmediate(this);
            return;
        }

        // Key format is TMPRO.name.instanceID. It is set only when empty, so later Resets keep the
        // existing key.
        if (fileKey == string.Empty)
        {
            fileKey = $"TMPRO.{tmpText.name}.{tmpText.GetInstanceID()}";
        }
    }

    public string GetStandardText()
    {
        return tmpText.text;
    }

    public void SetStandardText(string standardText)
    {
        if (ignore)
        {
            return;
        }

        tmpText.text = standardText;
    }

    public string GetDescription()
    {
        return tmpText.transform.GetPath();
    }

    public string GetStringId()
    {
        return fileKey;
    }

    private void LocalizationOnOnLanguageChange()
    {
        if (ignore)
        {
            return;
        }

        tmpText.text = Localization.GetLocalizedString(fileKey);
    }

    private void OnDestroy()
    {
        Localization.OnLanguageChange -= LocalizationOnOnLanguageChange;
    }
}
