/*
 * Shifts the sorting order of every SpriteRenderer and SpriteShapeRenderer below this object by
 * orderToAdd, leaving any on this object itself alone. It runs at Start and again each time the
 * button is pressed, so repeated runs add the offset again.
 */
using UnityEngine;
using UnityEngine.U2D;

public class OrderInLayerScript : MonoBehaviour
{
    [SerializeField] private int orderToAdd;

    private void Start()
    {
        GetChildrenSprites();
    }

    [NaughtyAttributes.Button("Apply Changes")]
    private void GetChildrenSprites()
    {
        var spriteList = gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (var sprite in spriteList)
        {
            if (gameObject != sprite.gameObject)
            {
                sprite.sortingOrder += orderToAdd;
            }
        }
        
        var spriteShapesList = gameObject.GetComponentsInChildren<SpriteShapeRenderer>();
        foreach (var sprite in spriteShapesList)
        {
            if (gameObject != sprite.gameObject)
            {
                sprite.sortingOrder += orderToAdd;
            }
        }
    }
}
