/*
 * Holds the boss room's inspector-tuned settings, grouped by attack state: floor change, wings,
 * swoop, feathers, projectiles and lava. Each setting is exposed through a get-only property, so
 * other scripts can read the values but not reassign them. The class has no Unity callbacks or
 * logic of its own. The BoxGroup, Label and Header attributes only shape how the fields appear in
 * the inspector. Prefab fields are typed to the controllers in this folder, so the inspector
 * accepts only prefabs that carry them.
 */
using UnityEngine;
using NaughtyAttributes;
using Com.LuisPedroFonseca.ProCamera2D;

public class FenixRoomController : MonoBehaviour
{
    /// <summary>
    /// A float read out through NextFloorHealthPercent; whether it is a fraction or a percent is
    /// decided by whatever reads it, not here.
    /// </summary>
    [SerializeField, BoxGroup("Floor Settings")] private float nextFloorHealthPercent;
    [SerializeField, BoxGroup("Floor Settings")] private float nextFloorWaitTime;
    /// <summary>
    /// Floor Settings also holds the camera boundaries below, which are exposed last, as
    /// Camera2DTriggerBoundaries.
    /// </summary>
    [SerializeField, BoxGroup("Floor Settings")] private Transform floorCenter;
    [SerializeField, BoxGroup("Floor Settings")] private ProCamera2DTriggerBoundaries camera2DTriggerBoundaries;

    /// <summary>
    /// Label renames the field in the inspector only; code and the property still use
    /// wingsGoPointSpeed.
    /// </summary>
    [SerializeField, BoxGroup("Wings State Settings"), Label("Speed")] private float wingsGoPointSpeed;
    [SerializeField, BoxGroup("Wings State Settings"), Label("Point")] private Transform wingsGoPoint;

    /// <summary>
    /// Header adds a caption above the next field; like the groups and labels, it changes nothing
    /// the properties return.
    /// </summary>
    [Header("Waves")]

    [SerializeField, BoxGroup("Wings State Settings"), Label("Amount")] private int wingsWavesAmount;
    [SerializeField, BoxGroup("Wings State Settings"), Label("Time Between")] private float wingsWavesTimeBetween;
    [SerializeField, BoxGroup("Wings State Settings"), Label("Wind Force")] private float wingsWavesWindForce;
    /// <summary>
    /// Left and right points come as a pair, matching the left/right pairs used by every other
    /// attack state here.
    /// </summary>
    [SerializeField, BoxGroup("Wings State Settings"), Label("Left Point")] private Transform wingsWaveLeftPoint;
    [SerializeField, BoxGroup("Wings State Settings"), Label("Right Point")] private Transform wingsWaveRightPoint;
    /// <summary>
    /// Typed as FenixWaveController, so the assigned prefab moves along its right axis, gets a
    /// random size and a delayed collider, and destroys itself after its lifeTime.
    /// </summary>
    [SerializeField, BoxGroup("Wings State Settings"), Label("Prefab")] private FenixWaveController wingsWavePrefab;


    [SerializeField, BoxGroup("Swoop State Settings"), Label("Speed")] private float swoopSpeed;
    [SerializeField, BoxGroup("Swoop State Settings"), Label("Rotation Speed")] private float swoopRotationSpeed;
    /// <summary>
    /// Stored as a float, like feathersFlightsAmount, projectilesBurstAmount and
    /// projectilesAmountPerBurst, while wingsWavesAmount and feathersAmount are ints. Changing a
    /// type here also changes what the matching property hands to callers.
    /// </summary>
    [SerializeField, BoxGroup("Swoop State Settings"), Label("Amount")] private float swoopAmount;
    /// <summary>
    /// Each side has three points (init, middle and final), read separately through the Swoop
    /// properties.
    /// </summary>
    [SerializeField, BoxGroup("Swoop State Settings"), Label("Init Left Point")] private Transform swoopInitLeftPoint;
    [SerializeField, BoxGroup("Swoop State Settings"), Label("Middle Left Point")] private Transform swoopMiddleLeftPoint;
    [SerializeField, BoxGroup("Swoop State Settings"), Label("Final Left Point")] private Transform swoopFinalLeftPoint;
    [SerializeField, BoxGroup("Swoop State Settings"), Label("Init Right Point")] private Transform swoopInitRightPoint;
    [SerializeField, BoxGroup("Swoop State Settings"), Label("Middle Right Point")] private Transform swoopMiddleRightPoint;
    [SerializeField, BoxGroup("Swoop State Settings"), Label("Final Right Point")] private Transform swoopFinalRightPoint;

    [SerializeField, BoxGroup("Feathers State Settings"), Label("Speed")] private float feathersSpeed;
    [SerializeField, BoxGroup("Feathers State Settings"), Label("Flights Amount")] private float feathersFlightsAmount;
    [SerializeField, BoxGroup("Feathers State Settings"), Label("Time Between Feather Attacks")] private float timeBetweenFeatherAttacks;
    [SerializeField, BoxGroup("Feathers State Settings"), Label("Left Point")] private Transform feathersLeftPoint;
    [SerializeField, BoxGroup("Feathers State Settings"), Label("Right Point")] private Transform feathersRightPoint;

    [Header("Feathers")]

    [SerializeField, BoxGroup("Feathers State Settings"), Label("Amount")] private int feathersAmount;
    [SerializeField, BoxGroup("Feathers State Settings"), Label("Time Between")] private float feathersTimeBetween;
    [SerializeField, BoxGroup("Feathers State Settings"), Label("Throw Left Point")] private Transform feathersThrowLeftPoint;
    [SerializeField, BoxGroup("Feathers State Settings"), Label("Throw Right Point")] private Transform feathersThrowRightPoint;
    /// <summary>
    /// Both feather prefabs use FenixFeatherController, so their fall, sway and hit handling come
    /// from the same script. They differ only in what each prefab sets in the inspector, such as
    /// size range, fall speeds and wave prefab.
    /// </summary>
    [SerializeField, BoxGroup("Feathers State Settings"), Label("Prefab")] private FenixFeatherController feathersPrefab;
    [SerializeField, BoxGroup("Feathers State Settings"), Label("PrefabBossRush")] private FenixFeatherController feathersPrefabBossRush;


    [SerializeField, BoxGroup("Projectiles State Settings"), Label("Speed")] private float projectilesSpeed;
    [SerializeField, BoxGroup("Projectiles State Settings"), Label("Left Point")] private Transform projectilesLeftPoint;
    [SerializeField, BoxGroup("Projectiles State Settings"), Label("Right Point")] private Transform projectilesRightPoint;

    [SerializeField, BoxGroup("Projectiles State Settings"), Label("Burst Amount")] private float projectilesBurstAmount;
    /// <summary>
    /// Burst settings are plain floats; turning them into directions and counts is left to the
    /// script that reads them.
    /// </summary>
    [SerializeField, BoxGroup("Projectiles State Settings"), Label("Burst Angles")] private float projectilesBurstAngles;
    [SerializeField, BoxGroup("Projectiles State Settings"), Label("Time Between Burst")] private float projectilesBurstTimeBetween;
    [SerializeField, BoxGroup("Projectiles State Settings"), Label("Projectiles Per Burst")] private float projectilesAmountPerBurst;

    /// <summary>
    /// FenixProjectileController flies along its right axis, so the spawn rotation sets its
    /// direction.
    /// </summary>
    [SerializeField, BoxGroup("Projectiles State Settings"), Label("Prefab")] private FenixProjectileController projectilesPrefab;


    [SerializeField, BoxGroup("Lava State Settings"), Label("Speed")] private float lavaSpeed;

    [SerializeField, BoxGroup("Lava State Settings"), Label("Left Point")] private Transform lavaLeftPoint;
    [SerializeField, BoxGroup("Lava State Settings"), Label("Right Point")] private Transform lavaRightPoint;

    [Header("Flights")]

    [SerializeField, BoxGroup("Lava State Settings"), Label("Flight Speed")] private float lavaFlightSpeed;
    [SerializeField, BoxGroup("Lava State Settings"), Label("Flight Time Between")] private float lavaFlightTimeBetween;
    /// <summary>
    /// A separate interval for boss rush, exposed beside the normal one; this class does not choose
    /// between them.
    /// </summary>
    [SerializeField, BoxGroup("Lava State Settings"), Label("Flight Time Between BossRush")] private float lavaFlightTimeBetweenBossRush;
    [SerializeField, BoxGroup("Lava State Settings"), Label("Up Left Flight Point")] private Transform lavaUpLeftFlightPoint;
    [SerializeField, BoxGroup("Lava State Settings"), Label("Down Left Flight Point")] private Transform lavaDownLeftFlightPoint;
    [SerializeField, BoxGroup("Lava State Settings"), Label("Up Right Flight Point")] private Transform lavaUpRightFlightPoint;
    [SerializeField, BoxGroup("Lava State Settings"), Label("Down Right Flight Point")] private Transform lavaDownRightFlightPoint;
    
    [Header("Rocks")]

    [SerializeField, BoxGroup("Lava State Settings"), Label("Time Between")] private float lavaRocksTimeBetween;

    /// <summary>
    /// Five rock points and seven rock prefabs are independent fields; nothing in this class pairs
    /// a point with a prefab.
    /// </summary>
    [SerializeField, BoxGroup("Lava State Settings"), Label("1 Rock Point")] private Transform lava1RockPoint;
    [SerializeField, BoxGroup("Lava State Settings"), Label("2 Rock Point")] private Transform lava2RockPoint;
    [SerializeField, BoxGroup("Lava State Settings"), Label("3 Rock Point")] private Transform lava3RockPoint;
    [SerializeField, BoxGroup("Lava State Settings"), Label("4 Rock Point")] private Transform lava4RockPoint;
    [SerializeField, BoxGroup("Lava State Settings"), Label("5 Rock Point")] private Transform lava5RockPoint;

    [SerializeField, BoxGroup("Lava State Settings"), Label("10 Rock Prefab")] private GameObject lava10RockPrefab;
    [SerializeField, BoxGroup("Lava State Settings"), Label("20 Rock Prefab")] private GameObject lava20RockPrefab;
    [SerializeField, BoxGroup("Lava State Settings"), Label("30 Rock Prefab")] private GameObject lava30RockPrefab;
    [SerializeField, BoxGroup("Lava State Settings"), Label("40 Rock Prefab")] private GameObject lava40RockPrefab;
    [SerializeField, BoxGroup("Lava State Settings"), Label("50 Rock Prefab")] private GameObject lava50RockPrefab;
    [SerializeField, BoxGroup("Lava State Settings"), Label("60 Rock Prefab")] private GameObject lava60RockPrefab;
    [SerializeField, BoxGroup("Lava State Settings"), Label("70 Rock Prefab")] private GameObject lava70RockPrefab;


    /// <summary>
    /// Each property returns its field on every read, so values edited in the inspector during play
    /// are seen at once.
    /// </summary>
    public float NextFloorHealthPercent {get {return nextFloorHealthPercent;}}
    public float NextFloorWaitTime {get {return nextFloorWaitTime;}}
    public Transform FloorCenter {get {return floorCenter;}}

    public float WingsGoPointSpeed {get {return wingsGoPointSpeed;}}
    public Transform WingsGoPoint {get {return wingsGoPoint;}}

    public int WingsWavesAmount {get {return wingsWavesAmount;}}
    public float WingsWavesTimeBetween {get {return wingsWavesTimeBetween;}}
    public float WingsWavesWindForce {get {return wingsWavesWindForce;}}
    public Transform WingsWaveLeftPoint {get {return wingsWaveLeftPoint;}}
    public Transform WingsWaveRightPoint {get {return wingsWaveRightPoint;}}
    public FenixWaveController WingsWavePrefab {get {return wingsWavePrefab;}}

    public float SwoopSpeed {get {return swoopSpeed;}}
    public float SwoopRotationSpeed {get {return swoopRotationSpeed;}}
    public float SwoopAmount {get {return swoopAmount;}}
    public Transform SwoopInitLeftPoint {get {return swoopInitLeftPoint;}}
    public Transform SwoopMiddleLeftPoint {get {return swoopMiddleLeftPoint;}}
    public Transform SwoopFinalLeftPoint {get {return swoopFinalLeftPoint;}}
    public Transform SwoopInitRightPoint {get {return swoopInitRightPoint;}}
    public Transform SwoopMiddleRightPoint {get {return swoopMiddleRightPoint;}}
    public Transform SwoopFinalRightPoint {get {return swoopFinalRightPoint;}}

    public float FeathersSpeed {get {return feathersSpeed;}}
    public float FeathersFlightsAmount {get {return feathersFlightsAmount;}}
    public float TimeBetweenFeatherAttacks {get {return timeBetweenFeatherAttacks;}}
    public Transform FeathersLeftPoint {get {return feathersLeftPoint;}}
    public Transform FeathersRightPoint {get {return feathersRightPoint;}}
    public int FeathersAmount {get {return feathersAmount;}}
    public float FeathersTimeBetween {get {return feathersTimeBetween;}}
    public Transform FeathersThrowLeftPoint {get {return feathersThrowLeftPoint;}}
    public Transform FeathersThrowRightPoint {get {return feathersThrowRightPoint;}}
    public FenixFeatherController FeathersPrefab {get {return feathersPrefab;}}
    public FenixFeatherController FeathersPrefabBossRush {get {return feathersPrefabBossRush;}}
                
    public float ProjectilesSpeed {get {return projectilesSpeed;}}
    public Transform ProjectilesLeftPoint {get {return projectilesLeftPoint;}}
    public Transform ProjectilesRightPoint {get {return projectilesRightPoint;}}
    public float ProjectilesBurstAmount {get {return projectilesBurstAmount;}}
    public float ProjectilesBurstAngles {get {return projectilesBurstAngles;}}
    public float ProjectilesBurstTimeBetween {get {return projectilesBurstTimeBetween;}}
    public float ProjectilesAmountPerBurst {get {return projectilesAmountPerBurst;}}
    public FenixProjectileController ProjectilesPrefab {get {return projectilesPrefab;}}
    
    public float LavaSpeed {get {return lavaSpeed;}}
    public Transform LavaLeftPoint {get {return lavaLeftPoint;}}
    public Transform LavaRightPoint {get {return lavaRightPoint;}}
    public float LavaFlightSpeed {get {return lavaFlightSpeed;}}
    public float LavaFlightTimeBetween {get {return lavaFlightTimeBetween;}}
    public float LavaFlightTimeBetweenBossRush {get {return lavaFlightTimeBetweenBossRush;}}
    public float LavaRocksTimeBetween {get {return lavaRocksTimeBetween;}}
    public Transform Lava1RockPoint {get {return lava1RockPoint;}}
    public Transform Lava2RockPoint {get {return lava2RockPoint;}}
    public Transform Lava3RockPoint {get {return lava3RockPoint;}}
    public Transform Lava4RockPoint {get {return lava4RockPoint;}}
    public Transform Lava5RockPoint {get {return lava5RockPoint;}}
    public GameObject Lava10RockPrefab {get {return lava10RockPrefab;}}
    public GameObject Lava20RockPrefab {get {return lava20RockPrefab;}}
    public GameObject Lava30RockPrefab {get {return lava30RockPrefab;}}
    public GameObject Lava40RockPrefab {get {return lava40RockPrefab;}}
    public GameObject Lava50RockPrefab {get {return lava50RockPrefab;}}
    public GameObject Lava60RockPrefab {get {return lava60RockPrefab;}}
    public GameObject Lava70RockPrefab {get {return lava70RockPrefab;}}
    public ProCamera2DTriggerBoundaries Camera2DTriggerBoundaries {get {return camera2DTriggerBoundaries;}}

}
