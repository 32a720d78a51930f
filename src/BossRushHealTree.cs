/*
 * In group mode with healing disallowed, the heal tree hides once a first-heal flag is saved.
 * While the tree exists it adds 100 to the King's blood cost reduction, and destroying it removes
 * that again.
 */
using UnityEngine;

public class BossRushHealTree : MonoBehaviour
{
    [SerializeField] GameObject[] items;
    [SerializeField] BoxCollider2D collider2D;

    private void Start()
    {
        if (BossRushManager.Instance != null && BossRushManager.Instance.BossRush != null)
        {
            // The flag is read before it is saved below, so the tree still shows on the first
            // group fight at current 0.
            if (!BossRushManager.Instance.BossRush.canHeal && BossRushManager.Instance.BossRush.mode == BossRushMode.Group
                && ESAsync.Load("BossRushGroupFirstHeal", false))
            {
                collider2D.enabled = false;
                foreach (var item in items)
                {
                    item.SetActive(false);
                }
            }

            if (BossRushManager.Instance.BossRush.mode == BossRushMode.Group && BossRushManager.Instance.BossRush.current == 0)
            {
                ESAsync.Save("BossRushGroupFirstHeal", true);
            }
        }

        // Must stay paired with the subtraction in OnDestroy, or the shared total drifts by 100
        // per instance.
        KingVariables._bloodCostTotalReduction += 100;
    }
    

    private void OnDestroy()
    {
        KingVariables._bloodCostTotalReduction -= 100;
    }
}
