/*
 * Runs the map's fast-travel mode as a three-step state machine stored in
 * TestMapScript._currentMode. In Map mode, pressing FastTravel enters SelectTeleport, but only
 * when the "GotDash" save key exists and the player is in a throne. In SelectTeleport, the stick
 * picks a throne and Submit moves to Teleport, where Submit loads the level and Cancel steps back.
 * mapThrones is matched by index with GameManager.Instance.thrones. Choosing a throne slides this
 * map so the throne sits on the center object. It then rebuilds an eight-direction table of
 * neighbouring thrones and draws pointer arrows toward them. _buttonPressed stops selection moves
 * from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MapThroneScript : MonoBehaviour
{
    [Header("References")]
    public GameObject backgroundTeleportMode;

    [SerializeField]
    private MapThrone[] mapThrones;

    [SerializeField]
    private MMFeedbacks changeClosestFeedbacks;

    [SerializeField]
    private GameObject mapTeleportLegend;

    [SerializeField]
    private GameObject mapTeleportLegendInteract;

    [SerializeField]
    private TMP_Text toolTipTeleport;

    [SerializeField]
    private GameObject center;

    [SerializeField]
    private GameObject fastTravelButton;

    [SerializeField]
    private GameObject cancelButton;

    [Header("Prefabs")]
    [SerializeField]
    private RectTransform thronePointerPrefab;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks teleportInFeedbacks;

    [SerializeField]
    private MMFeedbacks teleportOutFeedbacks;

    [SerializeField]
    private MMFeedbacks openToolTipTeleportFeedbacks;

    [SerializeField]
    private MMFeedbacks closeToolTipTeleportFeedbacks;

    [SerializeField]
    private MMFeedbacks acceptTeleportFeedbacks;

    [SerializeField]
    private MMFeedbacks moveTeleportFeedbacks;

    [SerializeField]
    private MMFeedbacks noMoveTeleportFeedbacks;

    private int playerID = 0;
    private Player _player;
    /// <summary>
    /// The status values written to the throne animators are 0 on deselect and 1 on select. The
    /// background animator gets 1 when entering selection and 2 when leaving it.
    /// </summary>
    private static readonly int ThroneAnimatorStatus = Animator.StringToHash("status");
    private static readonly int ThroneAnimatorPress = Animator.StringToHash("Press");
    private Animator _backgroundTeleportModeAnimator;
    private TestMapScript _testMapScript;
    /// <summary>
    /// This is the selected throne. It stays null until the first selection and is reset to null
    /// when selection mode is left.
    /// </summary>
    private MapThrone _currentThrone;
    /// <summary>
    /// This is true while a selection tween runs and for 0.1 real seconds after it; new selections
    /// are ignored during that time.
    /// </summary>
    private bool _buttonPressed;
    /// <summary>
    /// The keys are the angles 0, 45, … 315, added in ascending order, and the values may be null.
    /// GetAvailableThrone depends on the keys being enumerated in that order.
    /// </summary>
    private readonly Dictionary<float, MapThrone> _availableThrones = new Dictionary<float, MapThrone>(8);
    private readonly List<RectTransform> _thronePointers = new List<RectTransform>();
    private bool _canFastTravel;

    private void Awake()
    {
        _testMapScript = GetComponent<TestMapScript>();
        _backgroundTeleportModeAnimator = backgroundTeleportMode.GetComponent<Animator>();
    }

    private void Start()
    {
        _player = ReInput.players.GetPlayer(playerID);
    }

    private void OnEnable()
    {
        // This is read on every enable, so unlocking the save key takes effect the next time the
        // map opens.
        _canFastTravel = ESAsync.KeyExists("GotDash");
        _testMapScript._currentMode = TestMapScript.ViewMode.Map;
        // Each map icon is enabled only if its GameManager throne at the same index is available.
        // This needs thrones to have at least as many entries as mapThrones.
        for (int i = 0; i < mapThrones.Length; i++)
        {
            MapThrone mapToMove = mapThrones[i];
            mapToMove.enabled = GameManager.Instance.thrones[i].available;
            if (mapToMove.enabled)
            {
                mapToMove.GetComponent<SpriteRenderer>().sortingOrder = 19600;
            }

            if (mapToMove.ThroneAnimator != null)
            {
                // Every throne icon starts deselected whenever the map opens.
                mapToMove.ThroneAnimator.SetInteger(ThroneAnimatorStatus, 0);
            }
        }

        if (_canFastTravel && GameManager.Instance.inThrone)
        {
            mapTeleportLegend.SetActive(true);
        }
        else
        {
            mapTeleportLegend.SetActive(false);
        }

        fastTravelButton.SetActive(true);
        cancelButton.SetActive(false);
        toolTipTeleport.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        DestroyThronesPointers();
        mapTeleportLegendInteract.SetActive(false);
        cancelButton.SetActive(false);
        // Clearing this here means a map closed during the Teleport confirmation does not leave
        // CantUnPause set.
        GameManager.Instance.CantUnPause = false;
    }

    private void Update()
    {
        switch (_testMapScript._currentMode)
        {
            case TestMapScript.ViewMode.Map:
                if (_canFastTravel && GameManager.Instance.inThrone && _player.GetButtonDown("FastTravel"))
                {
                    _testMapScript._currentMode = TestMapScript.ViewMode.SelectTeleport;
                    teleportInFeedbacks?.PlayFeedbacks();
                    mapTeleportLegendInteract.SetActive(true);
                    fastTravelButton.SetActive(false);
                    if (!ESAsync.KeyExists("FirstFastTravel"))
                    {
                        ESAsync.Save("FirstFastTravel", true);
                    }
                    cancelButton.SetActive(true);
                    // The parent's scale is set to minZoom on both axes before a throne is
                    // selected.
                    transform.parent.localScale = new Vector3(_testMapScript.minZoom, _testMapScript.minZoom);
                    _backgroundTeleportModeAnimator.SetInteger(ThroneAnimatorStatus, 1);
                    // The throne in the active scene is marked available and stored as ThroneFrom.
                    // FindClosestThrone skips it, so the player cannot pick the throne they are
                    // standing in.
                    foreach (var t in GameManager.Instance.thrones)
                    {
                        if (t.sceneName.Equals(SceneManager.GetActiveScene().name))
                        {
                            t.available = true;
                            GameManager.Instance.ThroneFrom = t;
                            break;
                        }
                    }

                    // The first selection is the throne nearest the map center.
                    SelectClosestThrone();
                }

                break;

            case TestMapScript.ViewMode.SelectTeleport:
                Vector2 inputThrone = _player.GetAxis2D("MapHorizontalThrone", "MapVerticalThrone");
                // FastTravel acts as a toggle here, so it and Cancel both leave selection mode.
                if (_player.GetButtonDown("FastTravel") || _player.GetButtonDown("Cancel"))
                {
                    _testMapScript._currentMode = TestMapScript.ViewMode.Map;
                    teleportOutFeedbacks?.PlayFeedbacks();
                    mapTeleportLegendInteract.SetActive(false);
                    fastTravelButton.SetActive(true);
                    cancelButton.SetActive(false);
                    _backgroundTeleportModeAnimator.SetInteger(ThroneAnimatorStatus, 2);
                    foreach (var mapIcon in mapThrones)
                    {
                        if (mapIcon.ThroneAnimator != null)
                        {
                            mapIcon.ThroneAnimator.SetInteger(ThroneAnimatorStatus, 0);
                        }
                    }

                    DestroyThronesPointers();
                    _testMapScript.CenterKing();
                    _currentThrone = null;
                    _buttonPressed = false;
                }
                else if (inputThrone.magnitude > 0.2f)
                {
                    SelectThrone(inputThrone);
                }
                else
                {
                    // Submit is accepted only when the stick is inside the dead zone and a throne
                    // is selected.
                    if (_currentThrone != null && _player.GetButtonDown("Submit"))
                    {
                        _testMapScript._currentMode = TestMapScript.ViewMode.Teleport;
                        openToolTipTeleportFeedbacks?.PlayFeedbacks();
                        toolTipTeleport.gameObject.SetActive(true);
                        mapTeleportLegendInteract.SetActive(false);
                        // Pausing is locked while the confirmation tooltip is shown, and unlocked
                        // again on Cancel or on disable.
                        GameManager.Instance.CantUnPause = true;
                    }
                }

                break;

            case TestMapScript.ViewMode.Teleport:
                if (_player.GetButtonDown("Submit"))
                {
                    acceptTeleportFeedbacks?.PlayFeedbacks();
                    _currentThrone.ThroneAnimator.SetInteger(ThroneAnimatorStatus, 0);
                    _currentThrone.ThroneAnimator.SetTrigger(ThroneAnimatorPress);
                    // The selected icon's index in mapThrones picks the matching GameManager
                    // throne.
                    GameManager.Instance.ThroneTo = GameManager.Instance.thrones[mapThrones.IndexOf(_currentThrone)];
                    GameManager.Instance.UnMap(PauseMethods.PauseMenu);
                    // The king's facing is passed as enum value 1 when he faces right, otherwise
                    // 0.
                    GameManager.Instance.StorePointsOfEntry(GameManager.Instance.ThroneTo.sceneName, GameManager.Instance.ThroneTo.entryPointIndex,
                        (Character.FacingDirections)(KingVariables._Character.IsFacingRight ? 1 : 0));
                    LevelManager.Instance.GotoLevel(GameManager.Instance.ThroneTo.sceneName);
                }
                else if (_player.GetButtonDown("Cancel"))
                {
                    _testMapScript._currentMode = TestMapScript.ViewMode.SelectTeleport;
                    closeToolTipTeleportFeedbacks?.PlayFeedbacks();
                    toolTipTeleport.gameObject.SetActive(false);
                    mapTeleportLegendInteract.SetActive(true);
                    GameManager.Instance.CantUnPause = false;
                }

                break;
        }
    }


    /// <summary>
    /// Both guards are repeated inside the coroutines, which also check _buttonPressed before doing
    /// any work.
    /// </summary>
    private void SelectThrone(Vector2 direction)
    {
        if (_buttonPressed)
        {
            return;
        }

        StartCoroutine(SelectThroneCoroutine(direction));
    }

    private void SelectClosestThrone()
    {
        if (_buttonPressed)
        {
            return;
        }

        StartCoroutine(SelectClosestThroneCoroutine());
    }

    private IEnumerator SelectThroneCoroutine(Vector2 direction)
    {
        if (_buttonPressed)
        {
            yield break;
        }

        // The lookup uses the table built after the previous move. If no throne lies in that
        // direction, only the "no move" feedback plays.
        MapThrone throne = GetAvailableThrone(direction);
        if (throne == null)
        {
            noMoveTeleportFeedbacks?.PlayFeedbacks();
            yield break;
        }

        if (_currentThrone != null)
        {
            _currentThrone.ThroneAnimator.SetInteger(ThroneAnimatorStatus, 0);
        }

        throne.ThroneAnimator.SetInteger(ThroneAnimatorStatus, 1);
        _currentThrone = throne;
        _buttonPressed = true;
        // Moving this transform by (center − throne) puts the throne on the center. For example,
        // with center (0,0), map (5,0) and throne (8,2), the target is (−3,−2), and the throne
        // ends at (0,0).
        Vector3 toPoint = center.transform.position + transform.position - throne.transform.position;
        moveTeleportFeedbacks?.PlayFeedbacks();
        // SetUpdate(true) and WaitForSecondsRealtime run on unscaled time, so the move still works
        // while the game is paused with timeScale at 0.
        yield return transform.DOMove(toPoint, 0.4f).SetUpdate(true).WaitForCompletion();
        // The neighbour table is rebuilt after the move, because directions are measured from the
        // new map center.
        FindAvailableThrones();
        SetThronesPointers(throne);
        yield return new WaitForSecondsRealtime(0.1f);
        _buttonPressed = false;
    }

    private IEnumerator SelectClosestThroneCoroutine()
    {
        if (_buttonPressed)
        {
            yield break;
        }

        // This is the same flow as SelectThroneCoroutine, except the throne is chosen by distance
        // alone and no feedback plays on success or failure.
        MapThrone throne = FindClosestThrone();
        if (throne == null)
        {
            yield break;
        }

        if (_currentThrone != null)
        {
            _currentThrone.ThroneAnimator.SetInteger(ThroneAnimatorStatus, 0);
        }

        throne.ThroneAnimator.SetInteger(ThroneAnimatorStatus, 1);
        _currentThrone = throne;
        _buttonPressed = true;
        Vector3 toPoint = center.transform.position + transform.position - throne.transform.position;
        yield return transform.DOMove(toPoint, 0.4f).SetUpdate(true).WaitForCompletion();
        FindAvailableThrones();
        SetThronesPointers(throne);
        yield return new WaitForSecondsRealtime(0.1f);
        _buttonPressed = false;
    }

    private MapThrone FindClosestThrone()
    {
        float minDistance = float.MaxValue;
        MapThrone minIcon = null;
        for (int i = 0; i < mapThrones.Length; i++)
        {
            MapThrone icon = mapThrones[i];
            // Disabled icons, the current selection and the throne the player came from are never
            // candidates.
            if (!icon.enabled || icon == _currentThrone || GameManager.Instance.ThroneFrom == GameManager.Instance.thrones[i])
            {
                continue;
            }

            // Distances are measured from the TestMapScript center, not from this script's center
            // field.
            Vector2 distance = icon.transform.position - _testMapScript.center.transform.position;
            if (!(distance.magnitude < minDistance))
            {
                continue;
            }

            minDistance = distance.magnitude;
            minIcon = icon;
        }

        return minIcon;
    }

    private MapThrone FindClosestThrone(Vector2 direction)
    {
        float minDistance = float.MaxValue;
        MapThrone minIcon = null;
        for (int i = 0; i < mapThrones.Length; i++)
        {
            var icon = mapThrones[i];
            if (!icon.enabled || icon == _currentThrone || GameManager.Instance.ThroneFrom == GameManager.Instance.thrones[i])
            {
                continue;
            }

            Vector2 distance = icon.transform.position - _testMapScript.center.transform.position;
            if (distance.magnitude > minDistance)
            {
                continue;
            }

            // Only icons within 22.5° of the direction are candidates, which gives a 45° cone per
            // direction. Because the test is > rather than >=, an equal distance lets a later icon
            // replace an earlier one.
            if (Vector2.Angle(distance, direction) > 22.5f)
            {
                continue;
            }

            minDistance = distance.magnitude;
            minIcon = icon;
        }

        return minIcon;
    }

    private void FindAvailableThrones()
    {
        _availableThrones.Clear();
        // This builds eight directions, 45° apart, turning counter-clockwise from right: 0 is
        // right, 90 is up, 180 is left and 270 is down.
        for (int i = 0; i < 8; i++)
        {
            float angle = 45 * i;
            Vector2 direction = Quaternion.AngleAxis(angle, Vector3.forward) * Vector2.right;
            MapThrone icon = FindClosestThrone(direction);
            _availableThrones.Add(angle, icon);
        }
    }

    private MapThrone GetAvailableThrone(Vector2 direction)
    {
        // The input is rotated by 22.5° so each key covers 22.5° on either side of its direction.
        // For example, stick-up (90°) becomes 112.5°. The loop keeps the last key below 112.5,
        // which is 90, and returns the upward throne.
        direction = Quaternion.AngleAxis(22.5f, Vector3.forward) * direction;
        float angle = Vector2.right.Angle360(direction);
        MapThrone throne = null;
        foreach (var pair in _availableThrones)
        {
            if (angle <= pair.Key)
            {
                break;
            }
            throne = pair.Value;
        }

        return throne;
    }

    private void DestroyThronesPointers()
    {
        foreach (var rect in _thronePointers)
        {
            // This destroys the pointer GameObjects and then empties the list, so the list never
            // holds destroyed entries.
            Destroy(rect.gameObject);
        }

        _thronePointers.Clear();
    }

    private void SetThronesPointers(MapThrone throne)
    {
        DestroyThronesPointers();
        foreach (var pair in _availableThrones)
        {
            if (pair.Value == null)
            {
                continue;
            }

            // Each pointer is rotated to the exact angle toward its neighbour, not to the 45°
            // bucket it came from.
            var angle = Vector2.SignedAngle(Vector2.right, pair.Value.transform.position - throne.transform.position);
            // Pointers are parented to the selected throne at its local origin, so they move with
            // it.
            var newRect = Instantiate(thronePointerPrefab, Vector3.zero, Quaternion.identity, throne.transform);
            newRect.localPosition = Vector3.zero;
            newRect.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            _thronePointers.Add(newRect);
        }
    }
}
