/*
 * Fills one save slot's menu card from slot fileNumber each time the card is enabled. It sets the
 * hearts, arrows, gems, emblems, completion percent, zone thumbnail and name, and the queen icon.
 * If the slot is absent, or reading it throws, SetEmpty blanks the card. Hearts, arrows and gems
 * are only ever deactivated in LoadData, never reactivated, while emblems are set both ways.
 */
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System;
using TMPro;
using UnityEngine;

public class MainMenuFileController : MonoBehaviour
{
    [SerializeField] private GameObject[] fileHearts;
    [SerializeField] private GameObject[] arrows;
    [SerializeField] private GameObject[] gems;
    [SerializeField] private GameObject[] emblems;

    [SerializeField] private TextMeshPro filePercent;
    [SerializeField] private TextMeshPro fileNameText;
    
    [SerializeField] private SpriteRenderer zoneImage;
    [SerializeField] private Texture emptyFileTexture;

    [SerializeField] private GameObject queenDeadIcon;

    private static readonly int ShaderLocationTex = Shader.PropertyToID("_LocationTex");

    [SerializeField]
    public int fileNumber = 1;

    private void OnEnable()
    {
        InitParameters();
    }

    public void InitParameters()
    {
        try
        {
            if (ESAsync.SlotExists(fileNumber))
            {
                LoadData();

            }
            else
            {
                SetEmpty();
            }
        }
        catch (Exception)
        {
            SetEmpty();
        }
    }

    private void LoadData()
    {
        // Set uncompleted hearts if exist
        if (ESAsync.KeyExistsInSlot(fileNumber, "nHearts"))
        {
            // Hides the hearts above the saved count. Example: nHearts 3 with five hearts gives i
            // = 2, and j runs from 4 down to 3, hiding indices 3 and 4. A count of 0 or less hides
            // them all.
            for (int i = ESAsync.LoadFromSlot(fileNumber, "nHearts", 0) - 1, j = fileHearts.Length - 1; j > i; j--)
            {
                fileHearts[j].SetActive(false);
            }
        }
        else
        {
            for (int i = fileHearts.Length - 1; i > -1; i--)
            {
                fileHearts[i].SetActive(false);
            }
        }

        // Set uncompleted arrows if exist
        if (ESAsync.KeyExistsInSlot(fileNumber, "nArrows"))
        {
            // Arrows use fixed indices 0 to 2, whatever the array length. Example: nArrows 1 gives
            // i = 0 and hides indices 2 and 1.
            for (int i = ESAsync.LoadFromSlot(fileNumber, "nArrows", 0) - 1, j = 2; j > i; j--)
            {
                arrows[j].SetActive(false);
            }
        }
        else
        {
            for (int j = 2; j > -1; j--)
            {
                arrows[j].SetActive(false);
            }
        }

        // Set uncompleted gems if exist
        if (ESAsync.KeyExistsInSlot(fileNumber, "CharacterHealing.MaxLoads"))
        {
            // Gems follow the same pattern, counted from the saved CharacterHealing.MaxLoads
            // value.
            for (int i = ESAsync.LoadFromSlot(fileNumber, "CharacterHealing.MaxLoads", 0) - 1, j = 2; j > i; j--)
            {
                gems[j].SetActive(false);
            }
        }
        else
        {
            for (int j = 2; j > -1; j--)
            {
                gems[j].SetActive(false);
            }
        }

        // Set emblems that exists
        for (int i = 0; i < emblems.Length; i++)
        {
            // Each emblem is shown only if the slot holds a key equal to that emblem object's
            // name.
            if (ESAsync.KeyExistsInSlot(fileNumber, emblems[i].name))
            {
                emblems[i].SetActive(true);
            }
            else
            {
                emblems[i].SetActive(false);
            }
        }

        // Set percent if exists current progress
        if (ESAsync.KeyExistsInSlot(fileNumber, "CurrentProgress"))
        {
            // A CurrentProgress of 561 or more shows the fixed text 109%, ignoring nPercent.
            if (ESAsync.LoadFromSlot(fileNumber, "CurrentProgress", 0) >= 561)
            {
                filePercent.text = "109%";
            }
            else if (ESAsync.KeyExistsInSlot(fileNumber, "nPercent"))
            {
                // nPercent is stored as a fraction, and the 0.# format keeps at most one decimal.
                // Example: 0.4567 becomes 45.67, shown as "45.7%". The default is never used,
                // because the key was checked just before.
                var progress = ESAsync.LoadFromSlot(fileNumber, "nPercent", 0.008f) * 100;

                filePercent.text = String.Format("{0:0.#}%", progress);
            }
            else
            {
                filePercent.text = "";
                filePercent.gameObject.SetActive(false);
            }
        }
        else if(ESAsync.KeyExistsInSlot(fileNumber, "nPercent"))
        {
            var progress = ESAsync.LoadFromSlot(fileNumber, "nPercent", 0.008f) * 100;

            filePercent.text = String.Format("{0:0.#}%", progress);
        }
        else
        {
            filePercent.text = "";
            filePercent.gameObject.SetActive(false);
        }

        // If there is a zone/scene Save set it
        if (ESAsync.KeyExistsInSlot(fileNumber, "ActualMiniThronePath"))
        {
            // Reading the renderer's existing block, changing only _LocationTex and writing it
            // back keeps the other per-renderer properties and avoids creating a material
            // instance.
            var materialPropertyBlock = new MaterialPropertyBlock();
            zoneImage.GetPropertyBlock(materialPropertyBlock);

            // Slots 1 to 5 map to GameManager's per-slot thumbnails. Any other fileNumber writes
            // the block back without a new texture.
            switch (fileNumber)
            {
                case 1:
                    materialPropertyBlock.SetTexture(ShaderLocationTex,
                        GameManager.Instance.save1Thumbnail);
                    break;

                case 2:
                    materialPropertyBlock.SetTexture(ShaderLocationTex,
                        GameManager.Instance.save2Thumbnail);
                    break;

                case 3:
                    materialPropertyBlock.SetTexture(ShaderLocationTex,
                        GameManager.Instance.save3Thumbnail);
                    break;

                case 4:
                    materialPropertyBlock.SetTexture(ShaderLocationTex,
                        GameManager.Instance.save4Thumbnail);
                    break;

                case 5:
                    materialPropertyBlock.SetTexture(ShaderLocationTex,
                        GameManager.Instance.save5Thumbnail);
                    break;
            }

            zoneImage.SetPropertyBlock(materialPropertyBlock);

            if (ESAsync.KeyExistsInSlot(fileNumber, "ActualMiniThroneZoneNameKey"))
            {
                // The localized string is expected in the form zone#scene, and only the part after
                // '#' is shown. A null or empty result clears the name.
                var fileNameKey = Localization.GetLocalizedString(ESAsync.LoadFromSlot(fileNumber, "ActualMiniThroneZoneNameKey",
                    string.Empty));

                if (fileNameKey == null || fileNameKey.Equals(string.Empty))
                {
                    fileNameText.text = string.Empty;
                }
                else
                {
                    fileNameText.text = fileNameKey.Split('#')[1];
                }
            }
        }
        // if there is no zone/scene save set throne zone
        else if (ESAsync.KeyExistsInSlot(fileNumber, "nTexture"))
        {
            var materialPropertyBlock = new MaterialPropertyBlock();
            zoneImage.GetPropertyBlock(materialPropertyBlock);
            // nTexture indexes GameManager.thrones. Its portal texture becomes the thumbnail, and
            // the text after '#' in its localized fileKey becomes the name.
            materialPropertyBlock.SetTexture(ShaderLocationTex,
                GameManager.Instance.thrones[ESAsync.LoadFromSlot(fileNumber, "nTexture", 0)].portalTexture);
            zoneImage.SetPropertyBlock(materialPropertyBlock);

            if (ESAsync.KeyExistsInSlot(fileNumber, "nTexture"))
            {
                fileNameText.text = Localization.GetLocalizedString(
                        GameManager.Instance.thrones[ESAsync.LoadFromSlot(fileNumber, "nTexture", 0)].fileKey)
                    .Split('#')[1];
            }
        }
        // If there is nothing, set nothing :D
        else
        {
            // With no location data, only the thumbnail is reset to the empty texture; the name
            // text is left as it was.
            var emptyTextureBlock = new MaterialPropertyBlock();
            zoneImage.GetPropertyBlock(emptyTextureBlock);
            emptyTextureBlock.SetTexture(ShaderLocationTex, emptyFileTexture);
            zoneImage.SetPropertyBlock(emptyTextureBlock);
        }

        // The queen icon reflects QueenBossDeath, which counts as false when absent.
        queenDeadIcon.SetActive(ESAsync.LoadFromSlot(fileNumber, "QueenBossDeath", false));
    }

    private void SetEmpty()
    {
        for (int j = fileHearts.Length - 1; j > -1; j--)
        {
            fileHearts[j].SetActive(false);
        }

        for (int j = 2; j > -1; j--)
        {
            arrows[j].SetActive(false);
        }

        for (int j = 2; j > -1; j--)
        {
            gems[j].SetActive(false);
        }

        for (int j = 0; j < emblems.Length; j++)
        {
            emblems[j].SetActive(false);
        }

        // The empty card's name comes from the localization id of the TMProLocalizable attached to
        // the name text.
        fileNameText.text = Localization.GetLocalizedString(fileNameText.GetComponent<TMProLocalizable>().GetStringId());
        filePercent.text = "";
        filePercent.gameObject.SetActive(false);

        var materialPropertyBlock = new MaterialPropertyBlock();
        zoneImage.GetPropertyBlock(materialPropertyBlock);
        materialPropertyBlock.SetTexture(ShaderLocationTex, emptyFileTexture);
        zoneImage.SetPropertyBlock(materialPropertyBlock);

        queenDeadIcon.SetActive(false);
    }
}
