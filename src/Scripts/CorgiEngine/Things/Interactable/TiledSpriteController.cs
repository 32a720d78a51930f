/*
 * Each frame, in edit mode too, stretches the tiled sprite's width to distance and moves the tip
 * sprite to that same local x. Either sprite may be left unassigned.
 */
using UnityEngine;

[ExecuteAlways]
public class TiledSpriteController : MonoBehaviour
{
    [SerializeField] private float distance;
    public float Distance
    {
        get => distance;
        set => distance = value;
    }
    [SerializeField] private SpriteRenderer tiledSprite;
    [SerializeField] private SpriteRenderer tipSprite;

    private void Update()
    {
        if (tiledSprite != null)
        {
            var aux = tiledSprite.size;
            aux.x = distance;
            tiledSprite.size = aux ;
        }

        if (tipSprite != null)
        {
            var aux = tipSprite.transform.localPosition;
            aux.x = distance;
            tipSprite.transform.localPosition = aux;
        }
    }
}
