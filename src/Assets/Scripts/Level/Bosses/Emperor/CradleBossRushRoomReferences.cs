/*
 * Holds Inspector-assigned references to the boss-rush room's wall and floor damage objects and
 * its freeze, lightning and fire placeholders. Read/write properties let other code fetch or
 * replace them.
 */
using UnityEngine;

public class CradleBossRushRoomReferences : MonoBehaviour
{
    [SerializeField] private GameObject leftWallDamage;
    [SerializeField] private GameObject rightWallDamage;
    [SerializeField] private GameObject floorFireDamage;
    [SerializeField] private GameObject freezePlaceholder;
    [SerializeField] private GameObject lightningPlaceholder;
    [SerializeField] private GameObject firePlaceholder;
    
    
    /// <summary>
    /// Each property reads and writes its serialized field directly, with no checks or side
    /// effects.
    /// </summary>
    public GameObject LeftWallDamage { get => leftWallDamage; set => leftWallDamage = value; }
    public GameObject RightWallDamage { get => rightWallDamage; set => rightWallDamage = value; }
    public GameObject FreezePlaceholder { get => freezePlaceholder; set => freezePlaceholder = value; }
    public GameObject LightningPlaceholder { get => lightningPlaceholder; set => lightningPlaceholder = value; }
    public GameObject FirePlaceholder { get => firePlaceholder; set => firePlaceholder = value; }
    public GameObject FloorFireDamage { get => floorFireDamage; set => floorFireDamage = value; }
}
