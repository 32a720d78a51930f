/*
 * In group boss-rush mode, disables the given selectable on wake and greys out its label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DisableIfBossRushGroup : MonoBehaviour
{
    public Selectable selectable;
    public TMP_Text text;

    private void Awake()
    {
        if (BossRushManager.Instance.BossRush.mode == BossRushMode.Group)
        {
            selectable.enabled = false;
            text.color = Color.grey;
        }
    }
}
