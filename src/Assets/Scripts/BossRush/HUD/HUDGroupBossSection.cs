/*
 * Shows one boss inside a group entry: a sprite on its mesh image and a difficulty marker. The
 * mythic marker is for Mythic, the hard marker is for Hard or Normal, and neither shows otherwise.
 * SetColor changes only the RGB.
 */
using UnityEngine;

public class HUDGroupBossSection : MonoBehaviour
{
    [SerializeField] private GameObject hard;
    [SerializeField] private GameObject mythic;
    [SerializeField] private CustomMeshImageBossRush imageBossRush;

    public void Init(Sprite lockedSprite, BossDifficulty bossDifficulty)
    {
        mythic.SetActive(bossDifficulty == BossDifficulty.Mythic);
        hard.SetActive(bossDifficulty == BossDifficulty.Hard || bossDifficulty == BossDifficulty.Normal);
        imageBossRush.Init(lockedSprite);
    }

    public void SetColor(Color color)
    {
        imageBossRush.color = new Color(color.r, color.g, color.b, imageBossRush.color.a);
    }
}
