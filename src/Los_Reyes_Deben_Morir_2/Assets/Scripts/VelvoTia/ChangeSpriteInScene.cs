/*
 * Inspector-button tool that swaps sprites across the loaded scene, in edit mode too because of
 * ExecuteAlways. ChangeGraphic loads every Sprite under the Resources path named after
 * _newSprites. It then replaces the sprite of any SpriteRenderer or UI Image, inactive objects
 * included, whose current sprite has the same name. ChangeImagesToMesh turns on sprite-mesh
 * rendering for every Image.
 */
using UnityEngine;

[ExecuteAlways]
public class ChangeSpriteInScene : MonoBehaviour
{
    [SerializeField] private Texture _newSprites;

    [NaughtyAttributes.Button]
    void ChangeGraphic()
    {
        // Only the texture's name is used, as a Resources path, to find the replacement sprites.
        var myLoadedAssetBundle = Resources.LoadAll<Sprite>(_newSprites.name);

        var all = FindObjectsOfType<GameObject>(true);

        foreach (var go in all)
        {
            // An object holding both components only has its SpriteRenderer checked; if several
            // loaded sprites share a name, the last match wins.
            if (go.TryGetComponent<SpriteRenderer>(out var spriteRenderer))
            {
                foreach (var newSprite in myLoadedAssetBundle)
                {
                    if (spriteRenderer.sprite != null && spriteRenderer.sprite.name == newSprite.name)
                    {
                        spriteRenderer.sprite = newSprite;
                    }
                }
            }
            else if (go.TryGetComponent<UnityEngine.UI.Image>(out var imageRenderer))
            {
                foreach (var newSprite in myLoadedAssetBundle)
                {
                    if (imageRenderer.sprite != null && imageRenderer.sprite.name == newSprite.name)
                    {
                        imageRenderer.sprite = newSprite;
                    }
                }
            }
        }
    }
    
    [NaughtyAttributes.Button]
    void ChangeImagesToMesh()
    {
        var all = FindObjectsOfType<GameObject>(true);

        foreach (var go in all)
        {
            if (go.TryGetComponent<UnityEngine.UI.Image>(out var imageRenderer))
            {
                imageRenderer.useSpriteMesh = true;
            }
        }
    }
}
