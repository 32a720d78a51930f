/*
 * Every frame, writes the GameManager singleton's current and total secrets into a label as
 * "current / total", e.g. "3 / 10".
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;

public class SecretsHUD : MonoBehaviour
{
    [SerializeField] private TMP_Text secretsCounterText;

    private void Update()
    {
        secretsCounterText.text =
            $"{PersistentSingleton<GameManager>.Instance.currentSecrets} / {PersistentSingleton<GameManager>.Instance.totalSecrets}";
    }
}
