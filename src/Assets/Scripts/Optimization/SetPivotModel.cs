/*
 * Stores a map position, taken in Start from the local position, and a pivot vector, each exposed
 * through get and set methods; nothing here moves the transform.
 */
using UnityEngine;
using Unity.Collections;//using on Attribute

public class SetPivotModel : MonoBehaviour
{
    [ReadOnly] [SerializeField]
    private Vector2 mapPosition;

    public Vector2 pivot;

    void Start()
    {
        mapPosition = transform.localPosition;
    }

    public Vector2 GetMapPosition(){
        return mapPosition;
    }

    public void SetMapPosition(Vector2 newposition){
        mapPosition = newposition;
    }

    public Vector2 GetPivotPosition(){
        return pivot;

    }

    public void SetPivotPosition(Vector2 newpivot){
        pivot = newpivot;
    }
}
