/*
 * Declares two inspector-set fields, a show-hidden flag and a search name, with no behavior.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class SpriteLocator : MonoBehaviour
{
    [SerializeField] private bool showHidden = false;
    [SerializeField, FormerlySerializedAs("myNameIs")] private string SearchByName;
}
