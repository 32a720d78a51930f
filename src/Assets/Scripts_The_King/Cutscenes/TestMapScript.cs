/*
 * Drives an in-game map screen. It converts the king's scene position into a marker on a map
 * sprite through two pairs of reference points, then lets the player pan and zoom, place or remove
 * three colours of pins, toggle a legend, open a world-map overlay and snap back to the king.
 * Initialize must run before the component is enabled or updated, because it fetches the Rewired
 * player, the king transform and the scene-to-map scale that OnEnable, Update and the soul marker
 * depend on. Pin visibility and positions, the soul position and the first-time flag are stored as
 * ESAsync keys, so they carry over between openings. Update reads input only while _lockInput is
 * clear, but it resizes the icons every frame.
 */
using System.Collections;
using Cinemachine;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Rewired.Player;

public class TestMapScript : MonoBehaviour
{
    /// <summary>
    /// Seconds CenterKing's tween takes to slide the map until the king marker sits under the
    /// center sprite.
    /// </summary>
    public float centerCharacterDuration = 0.5f;

    [Header("References")]
    public float scale = 33.091399999999997f;
    public SpriteRenderer monoRenderer;
    public RectTransform monoSoul;
    public UIArrowIndicator monoSoulArrowIndicator;
    public RectTransform[] EmblemsList;
    public GameObject legend;
    public TestWorldMapScript testWorldMapScript;
    public GameObject worldMapLegend;
    public TMPro.TextMeshProUGUI yellowText;
    public TMPro.TextMeshProUGUI redText;
    public TMPro.TextMeshProUGUI greenText;

    /// <summary>
    /// Pin pools: each entry is a reusable marker that is switched on or off, never created. The
    /// array length and the KingVariables maximum both cap how many pins of a colour can be active.
    /// Each pin needs a child at index 0, which Update uses as a highlight.
    /// </summary>
    public GameObject[] BluePIList;
    public GameObject[] RedPIList;
    public GameObject[] GreenPIList;
    /// <summary>
    /// Focus sprite of the view. Pins are placed at it and removed or highlighted by their distance
    /// to it, and CenterKing aligns the king marker with it.
    /// </summary>
    public SpriteRenderer center;
    [SerializeField]
    private TMP_Text toolTipTeleport;
    public SpriteRenderer actualSceneSprite;
    /// <summary>
    /// When true, the king marker is never positioned from the scene, neither in Initialize nor in
    /// UpdateMono.
    /// </summary>
    public bool sceneWithoutMap;
    public GameObject firstTimePopup;

    [SerializeField]
    private GameObject characterButton;

    public float speed = 200.0f;

    [Header("FeedBacks")]
    public MMFeedbacks markerFeedbacks;
    public MMFeedbacks movementFeedbacks;
    public MMFeedbacks movementFeedbacksOut;
    public MMFeedbacks openCloseLegendFeedbacks;
    public MMFeedbacks zoomInFeedbacks;
    public MMFeedbacks zoomOutFeedbacks;
    public MMFeedbacks postZoomOutFeedbacks;
    public MMFeedbacks worldMapOpenFeedBacks;
    public MMFeedbacks worldMapCloseFeedBacks;
    /// <summary>
    /// Pan limits on this transform's local position. lockLeft and lockDown act as upper bounds and
    /// lockRight and lockUp as lower bounds; each is checked only for the stick direction that
    /// moves toward it.
    /// </summary>
    public float lockLeft;
    public float lockRight;
    public float lockUp;
    public float lockDown;
    [Header("ZoomOptions")]
    public float minZoom;
    public float maxZoom;
    public MenuController menuController;

    [Header("Scale")]
    public Transform mapScale1;
    public Transform mapScale2;
    public Transform sceneScale1;
    public Transform sceneScale2;

    private MapThroneScript _mapThroneScript;
    private Transform _theKing;
    private bool kingSetted = false;
    /// <summary>
    /// True once a single marker press has removed or placed a pin. It is cleared at the end of
    /// each press.
    /// </summary>
    private bool oneWasNear;
    private Vector3 spawnLocalPos;

    private int playerID = 0;
    private Rewired.Player player;
    /// <summary>
    /// Active pin counts, shown as count/max. They are recounted on enable and on each marker
    /// press.
    /// </summary>
    private int countYellow;
    private int countRed;
    private int countGreen;

    /// <summary>
    /// Edge flags, so feedbacks fire once when panning or zooming starts and once when it ends,
    /// rather than every frame.
    /// </summary>
    private bool movingMap;
    private bool zoomingInMap;
    private bool zoomingOutMap;

    /// <summary>
    /// Set for the length of CenterKing's tween, so input cannot move the map during the slide.
    /// </summary>
    private bool _lockInput;

    public void Initialize()
    {
        player = Rewired.ReInput.players.GetPlayer(playerID);

        // Ratio of scene distance to map distance between the paired points. Example: scene points
        // 330 apart and map points 10 apart give 33.
        scale = Vector3.Distance(sceneScale1.transform.position, sceneScale2.transform.position) / Vector3.Distance(mapScale1.transform.localPosition, mapScale2.transform.localPosition);
        _mapThroneScript = GetComponent<MapThroneScript>();
        // If both pairs coincide the ratio is 0/0, which is NaN, so it falls back to 1.
        if (float.IsNaN(scale))
            scale = 1.0f;

        // The popup stays until Update saves "MapLegendFirstTime" on the first button press.
        if (!ESAsync.KeyExists("MapLegendFirstTime"))
        {
            firstTimePopup.SetActive(true);
        }
        _theKing = KingVariables._theKing.transform;

        if (!sceneWithoutMap)
        {
            // The king's offset from sceneScale1, divided by scale, is added to mapScale1.
            // Example: with scale 33, a king 66 right of and 33 above sceneScale1 lands at
            // mapScale1 + (2, 1).
            monoRenderer.transform.localPosition = mapScale1.localPosition + new Vector3((_theKing.localPosition.x - sceneScale1.localPosition.x) / scale, (_theKing.localPosition.y - sceneScale1.localPosition.y) / scale);
            
        }
        
        // Unsaved maxima load as 0, which blocks placing any pin of that colour.
        KingVariables.maxYellowMarkers = ESAsync.Load("MaxYellowMarkers", 0);
        KingVariables.maxRedMarkers = ESAsync.Load("MaxRedMarkers", 0);
        KingVariables.maxGreenMarkers = ESAsync.Load("MaxGreenMarkers", 0);
    }

    public enum ViewMode
    {
        Map,
        Teleport,
        SelectTeleport,
        WorldMap
    }

    [HideInInspector]
    public ViewMode _currentMode;

    /// <summary>
    /// Every opening resets the view to Map mode, recentres on the king marker and restores the
    /// pins from saved state.
    /// </summary>
    void OnEnable()
    {
        _currentMode = ViewMode.Map;
        // Shifts this transform by minus the marker's local position times its own scale, so the
        // king marker lands on the parent's origin. Example: marker (2, 1) at scale 3 gives (-6,
        // -3).
        monoRenderer.enabled = false; transform.localPosition = new Vector3(-monoRenderer.transform.localPosition.x * transform.localScale.x, -monoRenderer.transform.localPosition.y * transform.localScale.y, 0); monoRenderer.enabled = true;
        countYellow = 0;
        // A pin with a saved entry takes its stored visibility and, if present, its stored
        // position. A pin without one keeps its current state, and either kind is counted if
        // active.
        foreach (var yellow in BluePIList)
        {
            if (ESAsync.KeyExists(yellow.name))
            {
                yellow.SetActive(ESAsync.Load<bool>(yellow.name, false));
                if (ESAsync.KeyExists("transform" + yellow.name))
                {
                    yellow.transform.localPosition = ESAsync.Load<Vector3>("transform" + yellow.name, Vector3.zero);
                }
            }
            if (yellow.activeSelf)
            {
                countYellow++;
            }

        }
        yellowText.text = countYellow.ToString() + "/" + KingVariables.maxYellowMarkers.ToString();
        countRed = 0;
        foreach (var red in RedPIList)
        {
            if (ESAsync.KeyExists(red.name))
            {
                red.SetActive(ESAsync.Load<bool>(red.name, false));
                if (ESAsync.KeyExists("transform" + red.name))
                {
                    red.transform.localPosition = ESAsync.Load<Vector3>("transform" + red.name, Vector3.zero);
                }
            }
            if (red.activeSelf)
            {
                countRed++;
            }
        }
        redText.text = countRed.ToString() + "/" + KingVariables.maxRedMarkers.ToString();
        countGreen = 0;
        foreach (var green in GreenPIList)
        {
            if (ESAsync.KeyExists(green.name))
            {
                green.SetActive(ESAsync.Load<bool>(green.name, false));
                if (ESAsync.KeyExists("transform" + green.name))
                {
                    green.transform.localPosition = ESAsync.Load<Vector3>("transform" + green.name, Vector3.zero);
                }
            }
            if (green.activeSelf)
            {
                countGreen++;
            }
        }
        greenText.text = countGreen.ToString() + "/" + KingVariables.maxGreenMarkers.ToString();

        LoadMonoSoul();
    }

    [Button]
    public void RepairMap()
    {
        sceneScale1 = GameObject.Find("SceneScale1").transform;
        sceneScale2 = GameObject.Find("SceneScale2").transform;

        foreach (var go in FindObjectsOfType<GameObject>(true))
        {
            if (go.name == actualSceneSprite.name)
            {
                Transform mapScale1Parent = go.transform.GetChild(0);
                Transform mapScale2Parent = go.transform.GetChild(1);
                if (go.transform.GetChild(0).name == "MapScale1")
                    mapScale1 = mapScale1Parent;
                if (go.transform.GetChild(1).name == "MapScale2")
                    mapScale2 = mapScale2Parent;
            }
        }
    }

    /// <summary>
    /// Uses the same mapping as Initialize to follow the king while the map is open, without
    /// recentring the view.
    /// </summary>
    public void UpdateMono()
    {
        if (sceneWithoutMap)
        {
            return;
        }

        // Position from point zero of the scene
        Vector3 kingLocalPosition = _theKing.localPosition;
        Vector3 scale1LocalPosition = sceneScale1.localPosition;

        // Transform to anchored coordinates
        monoRenderer.transform.localPosition = mapScale1.localPosition + new Vector3((kingLocalPosition.x - scale1LocalPosition.x) / scale, (kingLocalPosition.y - scale1LocalPosition.y) / scale);
    }

    /// <summary>
    /// If a soul position is saved, the marker is recomputed from the live soul when the soul is in
    /// the active scene, which also saves it again; otherwise the stored map position is used. With
    /// no saved key, the marker and its arrow are hidden.
    /// </summary>
    public void LoadMonoSoul()
    {
        if (ESAsync.KeyExists("Map.MonoSoul.Position"))
        {
            if (KingVariables._characterSoul.SoulScene.Equals(SceneManager.GetActiveScene().name))
            {
                UpdateMonoSoul(KingVariables._characterSoul.GetSoulWorldPosition());
            }
            else
            {
                monoSoul.localPosition = ESAsync.Load<Vector3>("Map.MonoSoul.Position", Vector3.zero);
            }
            monoSoul.gameObject.SetActive(true);
            monoSoulArrowIndicator.gameObject.SetActive(true);
        }
        else
        {
            monoSoul.gameObject.SetActive(false);
            monoSoulArrowIndicator.gameObject.SetActive(false);
        }
    }

    public void ShowMonoSoul(Vector3 soulWorldPosition)
    {
        monoSoul.gameObject.SetActive(true);
        monoSoulArrowIndicator.gameObject.SetActive(true);

        // Without both scene reference points, the marker keeps its last position.
        if (sceneScale1 && sceneScale2)
        {
            UpdateMonoSoul(soulWorldPosition);
        }
    }

    public void UpdateMonoSoul(Vector3 soulWorldPosition)
    {
        // Uses the same mapping as the king marker. The result is saved so that LoadMonoSoul can
        // show it from another scene.
        monoSoul.localPosition = mapScale1.transform.localPosition + new Vector3((soulWorldPosition.x - sceneScale1.localPosition.x) / scale, (soulWorldPosition.y - sceneScale1.localPosition.y) / scale);
        ESAsync.Save("Map.MonoSoul.Position", monoSoul.localPosition);
    }

    public void HideMonoSoul()
    {
        monoSoul.gameObject.SetActive(false);
        monoSoulArrowIndicator.gameObject.SetActive(false);
        // Once the key is removed, the next LoadMonoSoul hides the marker as well.
        ESAsync.DeleteKey("Map.MonoSoul.Position");
    }

    public void ResetTexture()
    {
        // Finds a FogOfWar2 on actualSceneSprite or its children and reloads its texture.
        actualSceneSprite.GetComponentInChildren<FogOfWar2>().ReloadTexture();
    }


    #region WorldMap

    /// <summary>
    /// Called by the world-map overlay after a zone is picked and by the WorldMap button. Returning
    /// to Map mode re-enables map input.
    /// </summary>
    public void CloseWorldMap()
    {
        _currentMode = ViewMode.Map;
        testWorldMapScript.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // The world-map legend is visible in Map and WorldMap modes and hidden in both teleport
        // modes. The activeSelf checks avoid calling SetActive every frame.
        if ( _currentMode == ViewMode.Map || _currentMode == ViewMode.WorldMap)
        {
            if (!worldMapLegend.activeSelf)
                worldMapLegend.SetActive(true);
        }
        else
        {
            if (worldMapLegend.activeSelf)
                worldMapLegend.SetActive(false);
        }


        // Refreshed every frame, so changes to the KingVariables maxima appear while the map is
        // open.
        yellowText.text = countYellow.ToString() + "/" + KingVariables.maxYellowMarkers.ToString();
        redText.text = countRed.ToString() + "/" + KingVariables.maxRedMarkers.ToString();
        greenText.text = countGreen.ToString() + "/" + KingVariables.maxGreenMarkers.ToString();

        if (!_lockInput)
        {
            // A single WorldMap press either opens or closes the overlay; the else-if keeps one
            // press from doing both.
            if (player.GetButtonDown("WorldMap") && _currentMode == ViewMode.Map)
            {
                worldMapOpenFeedBacks?.PlayFeedbacks();
                _currentMode = ViewMode.WorldMap;
                testWorldMapScript.gameObject.SetActive(true);
            }
            else if (player.GetButtonDown("WorldMap") && _currentMode == ViewMode.WorldMap)
            {
                worldMapCloseFeedBacks?.PlayFeedbacks();
                CloseWorldMap();
            }

            // A marker press first removes every active pin within 1.5 world units of the center.
            // Only if none was removed does it place one inactive pin, and only while the active
            // count is below the maximum.
            if (player.GetButtonDown("Marker") && _currentMode == ViewMode.Map)
            {

                // The count is rebuilt while looping and reduced for each removal, so afterwards
                // it equals the pins still active.
                countYellow = 0;
                foreach (var yellow in BluePIList)
                {
                    if (yellow.activeSelf)
                    {
                        countYellow++;
                        if (Mathf.Sqrt(Mathf.Pow(yellow.transform.position.x - center.transform.position.x, 2) + Mathf.Pow(yellow.transform.position.y - center.transform.position.y, 2)) < 1.5f)
                        {
                            oneWasNear = true;
                            yellow.transform.GetChild(0).gameObject.SetActive(false);
                            yellow.SetActive(false);
                            ESAsync.Save(yellow.name, yellow.activeSelf);
                            countYellow--;
                            markerFeedbacks?.PlayFeedbacks();

                        }
                    }
                }
                if (!oneWasNear)
                {
                    foreach (var yellow in BluePIList)
                    {
                        // Checking !oneWasNear here ends placement after the first pin.
                        if (!yellow.activeSelf && !oneWasNear && KingVariables.maxYellowMarkers > countYellow)
                        {

                            // Inverse of the OnEnable shift: the map point currently under the
                            // parent's origin. Example: map at (-6, -3) with scale 3 gives (2, 1).
                            yellow.transform.localPosition = new Vector3(-transform.localPosition.x / transform.localScale.x, -transform.localPosition.y / transform.localScale.y, 0f);
                            yellow.SetActive(true);
                            ESAsync.Save(yellow.name, yellow.activeSelf);
                            ESAsync.Save("transform" + yellow.name, yellow.transform.localPosition);
                            oneWasNear = true;
                            countYellow++;
                            markerFeedbacks?.PlayFeedbacks();
                        }
                    }

                }
                oneWasNear = false;
            }
            // Red pins follow the same remove-or-place rules as the yellow ones.
            if (player.GetButtonDown("Marker2") && _currentMode == ViewMode.Map)
            {

                countRed = 0;
                foreach (var red in RedPIList)
                {
                    if (red.activeSelf)
                    {
                        countRed++;
                        if (Mathf.Sqrt(Mathf.Pow(red.transform.position.x - center.transform.position.x, 2) + Mathf.Pow(red.transform.position.y - center.transform.position.y, 2)) < 1.5f)
                        {
                            oneWasNear = true;
                            red.transform.GetChild(0).gameObject.SetActive(false);
                            red.SetActive(false);
                            ESAsync.Save(red.name, red.activeSelf);
                            countRed--;
                            markerFeedbacks?.PlayFeedbacks();

                        }
                    }

                }
                if (!oneWasNear)
                {
                    foreach (var red in RedPIList)
                    {
                        if (!red.activeSelf && !oneWasNear && KingVariables.maxRedMarkers > countRed)
                        {
                            red.transform.localPosition = new Vector3(-transform.localPosition.x / transform.localScale.x, -transform.localPosition.y / transform.localScale.y, 0f);


                            red.SetActive(true);
                            ESAsync.Save(red.name, red.activeSelf);
                            ESAsync.Save("transform" + red.name, red.transform.localPosition);
                            oneWasNear = true;
                            countRed++;
                            markerFeedbacks?.PlayFeedbacks();
                        }
                    }
                }
                oneWasNear = false;

            }
            // Fires on a Map press in Map mode, or on any button or negative-axis press while the
            // first-time key is unsaved. Saving that key makes the second condition stop firing.
            if ((player.GetButtonDown("Map") && _currentMode == ViewMode.Map) || (!ESAsync.KeyExists("MapLegendFirstTime") && (player.GetAnyButtonDown() || player.GetAnyNegativeButtonDown())))
            {
                if (!ESAsync.KeyExists("MapLegendFirstTime"))
                {
                    ESAsync.Save("MapLegendFirstTime", true);
                }

                // Teleport mode is reached here only through the first-time condition: the tooltip
                // hides and the mode moves to SelectTeleport. Any other mode toggles the legend.
                if (_currentMode == ViewMode.Teleport)
                {
                    toolTipTeleport.gameObject.SetActive(false);
                    _currentMode = ViewMode.SelectTeleport;

                }
                else
                {
                    openCloseLegendFeedbacks?.PlayFeedbacks();
                    legend.SetActive(!legend.activeSelf);
                }

            }
            // Green pins follow the same remove-or-place rules.
            if (player.GetButtonDown("Marker3") && _currentMode == ViewMode.Map)
            {

                countGreen = 0;
                foreach (var green in GreenPIList)
                {
                    if (green.activeSelf)
                    {
                        countGreen++;
                        if (Mathf.Sqrt(Mathf.Pow(green.transform.position.x - center.transform.position.x, 2) + Mathf.Pow(green.transform.position.y - center.transform.position.y, 2)) < 1.5f)
                        {
                            oneWasNear = true;
                            green.transform.GetChild(0).gameObject.SetActive(false);
                            green.SetActive(false);
                            ESAsync.Save(green.name, green.activeSelf);
                            countGreen--;
                            markerFeedbacks?.PlayFeedbacks();

                        }
                    }
                }
                if (!oneWasNear)
                {
                    foreach (var green in GreenPIList)
                    {
                        if (!green.activeSelf && !oneWasNear && KingVariables.maxGreenMarkers > countGreen)
                        {
                            green.transform.localPosition = new Vector3(-transform.localPosition.x / transform.localScale.x, -transform.localPosition.y / transform.localScale.y, 0f);
                            green.SetActive(true);
                            ESAsync.Save(green.name, green.activeSelf);
                            ESAsync.Save("transform" + green.name, green.transform.localPosition);
                            oneWasNear = true;
                            countGreen++;
                            markerFeedbacks?.PlayFeedbacks();
                        }

                    }
                }

                oneWasNear = false;
            }

            // Holding ZoomPlus alone zooms in; holding both zoom buttons does nothing.
            if (player.GetButton("ZoomPlus") && !player.GetButton("ZoomMinus") && _currentMode == ViewMode.Map)
            {
                if (transform.parent.localScale.x < maxZoom)
                {

                    if (!zoomingInMap)
                    {
                        zoomOutFeedbacks?.StopFeedbacks();
                        zoomInFeedbacks?.StopFeedbacks();
                        zoomInFeedbacks?.PlayFeedbacks();
                        zoomingInMap = true;
                    }
                    // The step grows with the zoom: 0.4 × unscaled frame time × (1 + scale).
                    // Example: at scale 1 and 0.02 s it adds 0.016, and the result is clamped to
                    // maxZoom.
                    float velocity = 1.0f;
                    velocity += transform.parent.localScale.x;
                    Vector3 zoomIn = transform.parent.localScale + new Vector3(0.4f, 0.4f, 0.4f) * (Time.unscaledDeltaTime * velocity);

                    if (zoomIn.x > maxZoom)
                    {
                        transform.parent.localScale = new Vector3(maxZoom, maxZoom, maxZoom);
                    }
                    else
                    {
                        transform.parent.localScale = zoomIn;
                    }
                }
            }
            else
            {
                // On release, postZoomOutFeedbacks plays once; the same feedback ends both zoom
                // directions.
                if (zoomingInMap)
                {
                    postZoomOutFeedbacks?.PlayFeedbacks();
                    zoomingInMap = false;
                }

            }
            if (player.GetButton("ZoomMinus") && !player.GetButton("ZoomPlus") && _currentMode == ViewMode.Map)
            {
                if (transform.parent.localScale.x > minZoom)
                {

                    if (!zoomingOutMap)
                    {
                        zoomInFeedbacks?.StopFeedbacks();
                        zoomOutFeedbacks?.StopFeedbacks();
                        zoomOutFeedbacks?.PlayFeedbacks();
                        zoomingOutMap = true;
                    }
                    float velocity = 1.0f;
                    velocity += transform.parent.localScale.x;
                    // Mirrors zooming in. Example: at scale 2 and 0.02 s it subtracts 0.024, and
                    // the result is clamped to minZoom.
                    Vector3 zoomOut = transform.parent.localScale + new Vector3(-0.4f, -0.4f, -0.4f) * (Time.unscaledDeltaTime * velocity);
                    if (zoomOut.x < minZoom)
                    {
                        transform.parent.localScale = new Vector3(minZoom, minZoom, minZoom);
                    }
                    else
                    {
                        transform.parent.localScale = zoomOut;
                    }
                }
            }
            else
            {
                if (zoomingOutMap)
                {
                    postZoomOutFeedbacks?.PlayFeedbacks();
                    zoomingOutMap = false;
                }
            }
            // The stick must pass the 0.25 dead zone, and the map moves opposite to the stick.
            if (player.GetAxis("UIHorizontal") < -0.25f && transform.localPosition.x < lockLeft && _currentMode == ViewMode.Map)
            {
                if (!movingMap)
                {
                    StartCoroutine(DelayScrapingMap());
                    movingMap = true;
                }
                // The per-frame move is speed × s × dt / (1 + 200 s) × -axis, where s is the zoom.
                // Example: speed 200, s 1, dt 0.02 and a full stick give about 0.0199. Unscaled
                // time keeps panning working when timeScale is 0.
                transform.position += speed * transform.parent.localScale.x * Time.unscaledDeltaTime / (1 + 200 * transform.parent.localScale.x) * -new Vector3(player.GetAxis("UIHorizontal"), 0, 0);
            }
            else if (player.GetAxis("UIHorizontal") > 0.25f && transform.localPosition.x > lockRight && _currentMode == ViewMode.Map)
            {

                if (!movingMap)
                {
                    StartCoroutine(DelayScrapingMap());
                    movingMap = true;
                }
                transform.position += speed * transform.parent.localScale.x * Time.unscaledDeltaTime / (1 + 200 * transform.parent.localScale.x) * -new Vector3(player.GetAxis("UIHorizontal"), 0, 0);
            }


            if (player.GetAxis("UIVertical") < -0.25f && transform.localPosition.y < lockDown && _currentMode == ViewMode.Map)
            {
                if (!movingMap)
                {
                    StartCoroutine(DelayScrapingMap());
                    movingMap = true;
                }
                transform.position += speed * transform.parent.localScale.x * Time.unscaledDeltaTime / (1 + 200 * transform.parent.localScale.x) * -new Vector3(0, player.GetAxis("UIVertical"), 0);
            }
            else if (player.GetAxis("UIVertical") > 0.25f && transform.localPosition.y > lockUp && _currentMode == ViewMode.Map)
            {
                if (!movingMap)
                {
                    movingMap = true;
                    StartCoroutine(DelayScrapingMap());
                }
                transform.position += speed * transform.parent.localScale.x * Time.unscaledDeltaTime / (1 + 200 * transform.parent.localScale.x) * -new Vector3(0, player.GetAxis("UIVertical"), 0);

            }

            // Once both axes are back inside the dead zone, the movement feedback stops after a
            // short delay and the out feedback plays.
            if (movingMap && player.GetAxis("UIVertical") < 0.25f && player.GetAxis("UIVertical") > -0.25 && player.GetAxis("UIHorizontal") > -0.25f && player.GetAxis("UIHorizontal") < 0.25f)
            {
                StartCoroutine(DelayStopScrapingMap());
                movementFeedbacksOut?.PlayFeedbacks();
                movingMap = false;


            }

            // The recentre button appears only in Map mode, where LB1 triggers CenterKing.
            if (_currentMode == ViewMode.Map)
            {
                if (!characterButton.activeSelf)
                {
                    characterButton.SetActive(true);
                }
                if (player.GetButtonDown("LB1"))
                {
                    CenterKing();
                }
            }
            else
            {
                if (characterButton.activeSelf)
                {
                    characterButton.SetActive(false);
                }
            }
        }
        // Icon sizes are divided by the zoom, so their on-screen size stays fixed. Example: at
        // zoom 2 the center sprite is 9.375 and each pin is 0.0375.
        center.transform.localScale = 18.75f / transform.parent.localScale.x * Vector3.one;
        monoRenderer.transform.localScale = 0.2f / (transform.parent.localScale.x * 2) * Vector3.one;
        monoSoul.transform.localScale = 0.3f / transform.parent.localScale.x * Vector3.one;
        foreach (var EmblemsOBJ in EmblemsList)
        {
            EmblemsOBJ.transform.localScale = 0.2f / (transform.parent.localScale.x * 2) * Vector3.one;
        }
        foreach (var yellow in BluePIList)
        {
            yellow.transform.localScale = 0.15f / transform.parent.localScale.x / 2 * Vector3.one;

            if (yellow.activeSelf)
            {
                // An active pin shows its highlight child only within 1 world unit of the center,
                // inside the 1.5 radius where a marker press removes it.
                if (Mathf.Sqrt(Mathf.Pow(yellow.transform.position.x - center.transform.position.x, 2) + Mathf.Pow(yellow.transform.position.y - center.transform.position.y, 2)) < 1f)
                {
                    yellow.transform.GetChild(0).gameObject.SetActive(true);

                }
                else
                {
                    yellow.transform.GetChild(0).gameObject.SetActive(false);
                }
            }
        }

    



        foreach (var red in RedPIList)
        {
            red.transform.localScale = 0.15f / transform.parent.localScale.x / 2 * Vector3.one;
            if (red.activeSelf)
            {
                if (Mathf.Sqrt(Mathf.Pow(red.transform.position.x - center.transform.position.x, 2) + Mathf.Pow(red.transform.position.y - center.transform.position.y, 2)) < 1f)
                {
                    red.transform.GetChild(0).gameObject.SetActive(true);

                }
                else
                {
                    red.transform.GetChild(0).gameObject.SetActive(false);
                }
            }

        }
        foreach (var green in GreenPIList)
        {
            green.transform.localScale = 0.15f / transform.parent.localScale.x / 2 * Vector3.one;
            if (green.activeSelf)
            {
                if (Mathf.Sqrt(Mathf.Pow(green.transform.position.x - center.transform.position.x, 2) + Mathf.Pow(green.transform.position.y - center.transform.position.y, 2)) < 1f)
                {
                    green.transform.GetChild(0).gameObject.SetActive(true);

                }
                else
                {
                    green.transform.GetChild(0).gameObject.SetActive(false);
                }
            }

        }

    }

    /// <summary>
    /// Moves the map by the world-space gap between the center sprite and the king marker.
    /// SetUpdate(true) runs the tween on unscaled time, and input unlocks when it completes.
    /// </summary>
    public void CenterKing()
    {
        _lockInput = true;

        Vector2 distance = center.transform.position - monoRenderer.transform.position;
        transform.DOMove(transform.position + (Vector3)distance, centerCharacterDuration).SetUpdate(true).SetEase(Ease.Linear).OnComplete(() => { _lockInput = false; });

    }

    /// <summary>
    /// Starts the movement feedback 0.1 s of real time after panning begins, and only if panning is
    /// still going, so short nudges trigger none.
    /// </summary>
    IEnumerator DelayScrapingMap()
    {


        yield return new WaitForSecondsRealtime(0.10f);
        if (movingMap)
        {
            movementFeedbacks?.StopFeedbacks();
            movementFeedbacks?.PlayFeedbacks();
        }


    }
    /// <summary>
    /// Stops the movement feedback 0.05 s of real time after panning ends.
    /// </summary>
    IEnumerator DelayStopScrapingMap()
    {

        yield return new WaitForSecondsRealtime(0.05f);
        movementFeedbacks?.StopFeedbacks();

    }


    #endregion
}
