/*
 * Helpers for boss gems and gem slots. Gems are stored in the save as flags under "Perks." plus
 * the enum name, and slots are the six king perks in GemSlot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class BossRushUtils
{
    private static readonly KingPerks.PerkId[] GemSlot =
    {
        KingPerks.PerkId.ItemSlot1,
        KingPerks.PerkId.ItemSlot2,
        KingPerks.PerkId.ItemSlot3,
        KingPerks.PerkId.ItemSlot4,
        KingPerks.PerkId.ItemSlot5,
        KingPerks.PerkId.ItemSlot6,
    };
    
    public static void SetBossGemsList(List<BossGems> bossGemsList)
    {
        foreach (var gem in bossGemsList)
        {
            ESAsync.Save<bool>("Perks." + gem, false);
        }
    }

    /// <summary>
    /// A gem is listed when its key exists; the value saved under that key is not read.
    /// </summary>
    public static List<BossGems> GetPlayerGems()
    {
        return Enum.GetValues(typeof(BossGems))
            .Cast<BossGems>()
            .ToList()
            .Where(gem => ESAsync.KeyExists("Perks." + gem))
            .ToList();
    }

    public static int GetPlayerGemSlots()
    {
        return GemSlot.Count(id => KingPerks.Perks[id].Acquired);
    }

    /// <summary>
    /// Refunds all six slot perks, then acquires the first ones in order. For example, 2 gives
    /// ItemSlot1 and ItemSlot2, 9 is clamped to 6, and zero or less leaves none.
    /// </summary>
    public static void SetGemSlots(int maxGemSlot)
    {
        foreach (var id in GemSlot)
        {
            KingPerks.RefundPerk(id);
        }
        
        maxGemSlot = Math.Min(GemSlot.Length, maxGemSlot);
        for (var i = 0; i < maxGemSlot; i++)
        {
            KingPerks.AcquirePerk(GemSlot[i]);
        }
    }
}
