/*
 * Component that only carries a settable reference to a CharacterSoulContainer.
 */
using UnityEngine;

public class CharacterSoulContainerExtension : MonoBehaviour
{
    public CharacterSoulContainer SoulContainer { get; set; }
}
