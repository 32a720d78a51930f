/*
 * Shows the player's position in a multi-boss rush as a localized title and a "current/total"
 * counter. It hides itself in single-boss mode, and leaves its texts untouched when no rush is
 * active.
 */
using Fungus;
using UnityEngine;
using UnityEngine.UI;

public class HUDBossRushProgress : MonoBehaviour
{
    [SerializeField] private TMPro.TextMeshProUGUI title;
    [SerializeField] private TMPro.TextMeshProUGUI progress;

    private void Start()
    {
        if (BossRushManager.Instance == null || BossRushManager.Instance.BossRush == null)
        {
            return;
        }
        if (BossRushManager.Instance.BossRush.mode == BossRushMode.Single)
        {
            gameObject.SetActive(false);
            return;
        }

        title.text = Localization.GetLocalizedString("BossRushProgress.Title");
        // current is printed as stored. For example, current 2 in a list of five bosses shows
        // "2/5".
        progress.text = BossRushManager.Instance.BossRush.current.ToString()
                        + "/" + BossRushManager.Instance.BossRush.bossList.Count;
    }
}
