/*
 * Sets this object active from a saved bool whose key is its own name joined with its parent's
 * name. When the key is missing, a non-base sprite saves false and runs again, which hides it; a
 * base sprite is left unchanged. SaveItemState stores a new state and reapplies it.
 */
using UnityEngine;

public class LoadMapItems : MonoBehaviour
{
    public bool baseSprite;
    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        if (ESAsync.KeyExists(gameObject.name + transform.parent.name))
        {
            gameObject.SetActive(ESAsync.Load(gameObject.name + transform.parent.name, false));
        }
        else if (!baseSprite)
        {
            ESAsync.Save(gameObject.name + transform.parent.name, false);
            Initialize();
        }
    }

    public void SaveItemState(bool state)
    {
        ESAsync.Save(gameObject.name + transform.parent.name, state);
        Initialize();
    }
}
