/*
 * Turns a room into a lift that the player drives from an in-room console through a Fungus
 * flowchart, sliding the room and the King together to the nearest point of the parent
 * UnderSeaPuzzle in the chosen direction. Raycasts from four edge markers decide which directions
 * are free and which doors to open: a door opens with the facing door of an adjoining MovingRoom,
 * or on its own against an object tagged DoorRoom. A move runs as one coroutine that freezes the
 * character, closes doors, slides, may run an arena wave, reopens doors, and then restores the
 * camera and control. The _moving flag stops a second move from starting until that sequence ends.
 */
using System;
using System.Collections;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class MovingRoom : MonoBehaviour
{
    /// <summary>
    /// Travel speed in world units per second; Move multiplies it by Time.deltaTime each frame, so
    /// at 10 a 20-unit trip takes about two seconds.
    /// </summary>
    [Header("Settings")]
    [SerializeField] private float speed;

    /// <summary>
    /// Each door is optional: the door methods skip a missing one, and DoorsEnd counts it as
    /// finished.
    /// </summary>
    [Header("Doors")]
    [SerializeField] private MovingPlatform upDoor;
    [SerializeField] private MovingPlatform downDoor;
    [SerializeField] private MovingPlatform leftDoor;
    [SerializeField] private MovingPlatform rightDoor;
    
    /// <summary>
    /// Length of every ray cast from the four caster transforms, each sent outward from its own
    /// side of the room.
    /// </summary>
    [Header("Detection")] 
    [SerializeField] private float detectDistance;
    [SerializeField] private Transform upRayCaster;
    [SerializeField] private Transform downRayCaster;
    [SerializeField] private Transform leftRayCaster;
    [SerializeField] private Transform rightRayCaster;
    
    private UnderSeaPuzzle _underSeaPuzzle;
    private ProCamera2DTriggerBoundaries _boundaries;
    private ButtonActivated _buttonActivated;
    private Fungus.Flowchart _flowchart;
    private Vector3 _initPosition;
    /// <summary>
    /// Set for the whole Move coroutine; while it is true the four Move methods return at once.
    /// </summary>
    private bool _moving;
    private bool _resetting;
    private bool _resettingThisRoom;
    /// <summary>
    /// OnAllEnemiesDead clears this, which releases the wait inside Move.
    /// </summary>
    private bool _arenaRunning;

    private void Awake()
    {
        _underSeaPuzzle = GetComponentInParent<UnderSeaPuzzle>();
        // The true argument also finds inactive children, which matters because the flowchart
        // stays inactive except while the console is open.
        _boundaries = GetComponentInChildren<ProCamera2DTriggerBoundaries>(true);
        _flowchart = GetComponentInChildren<Fungus.Flowchart>(true);
        _buttonActivated = GetComponentInChildren<ButtonActivated>(true);
    }

    private void Start()
    {
        _initPosition = transform.position;
        
        // Closing and then opening leaves every door that faces a neighbour room's door or a
        // DoorRoom open at scene start, and the rest untouched.
        CloseConnectedDoors();
        
        OpenConnectedDoors();
    }

    /// <summary>
    /// Freezes the character and fills the flowchart's direction flags before activating it, so the
    /// flowchart starts with current values.
    /// </summary>
    public void OpenConsole()
    {
        KingVariables._Character.Freeze();
        CheckDirections();
        
        _flowchart.gameObject.SetActive(true);
    }
    
    public void CloseConsole()
    {
        _flowchart.gameObject.SetActive(false);
        KingVariables._Character.UnFreeze();
    }

    /// <summary>
    /// A ray that hits a Platforms or MovingPlatforms collider within detectDistance sets that
    /// direction to false, and no hit sets it to true; the 5-unit sideways offsets match the ones
    /// the Move methods use.
    /// </summary>
    private void CheckDirections()
    {
        var hit = Physics2D.Raycast(upRayCaster.position - new Vector3(5f,0f), Vector2.up, detectDistance,
        LayerMask.GetMask("Platforms","MovingPlatforms"));
        if (hit && hit.transform)
        {
            _flowchart.SetBooleanVariable("up", false);
        }
        else
        {
            _flowchart.SetBooleanVariable("up", true);
        }
        
        hit = Physics2D.Raycast(downRayCaster.position + new Vector3(5f,0f), Vector2.down, detectDistance,
            LayerMask.GetMask("Platforms","MovingPlatforms"));
        if (hit && hit.transform)
        {
            _flowchart.SetBooleanVariable("down", false);
        }
        else
        {
            _flowchart.SetBooleanVariable("down", true);
        }
        
        hit = Physics2D.Raycast(leftRayCaster.position - new Vector3(0f,5f), Vector2.left, detectDistance,
            LayerMask.GetMask("Platforms","MovingPlatforms"));
        if (hit && hit.transform)
        {
            _flowchart.SetBooleanVariable("left", false);
        }
        else
        {
            _flowchart.SetBooleanVariable("left", true);
        }
        
        hit = Physics2D.Raycast(rightRayCaster.position + new Vector3(0f,5f), Vector2.right, detectDistance,
            LayerMask.GetMask("Platforms","MovingPlatforms"));
        if (hit && hit.transform)
        {
            _flowchart.SetBooleanVariable("right", false);
        }
        else
        {
            _flowchart.SetBooleanVariable("right", true);
        }
    }

    [Button("Move Up")]
    public void MoveUp()
    {
        if (_moving) return;
        
        // The console closes and control returns before the ray check, so a blocked move simply
        // ends the console session.
        CloseConsole();
        
        var hit = Physics2D.Raycast(upRayCaster.position - new Vector3(5f,0f), Vector2.up, detectDistance,
            LayerMask.GetMask("Platforms","MovingPlatforms"));
        if (hit && hit.transform) return;
        
        // Takes the nearest point above: x must be within 2 units of the room's (compared as
        // absolute values) and y more than 2 above, and the lowest such point wins. E.g. with the
        // room at (10, 0) and points at (11, 5), (10, 12) and (30, 5), the choice is (11, 5).
        // First throws if no point qualifies.
        var destination = _underSeaPuzzle.MovingPoints
            .Select(t => t.position)
            .Where(p => Mathf.Abs(Mathf.Abs(p.x) - Mathf.Abs(transform.position.x)) < 2f)
            .Where(p => p.y > transform.position.y + 2f)
            .OrderBy(p => p.y)
            .First();
        
        StartCoroutine(Move(destination));
    }
    
    [Button("Move Down")]
    public void MoveDown()
    {
        if (_moving) return;
        
        CloseConsole();
        
        var hit = Physics2D.Raycast(downRayCaster.position + new Vector3(5f,0f), Vector2.down, detectDistance,
            LayerMask.GetMask("Platforms","MovingPlatforms"));
        if (hit && hit.transform) return;
        
        // Mirrors MoveUp: it keeps points more than 2 units below and orders by descending y, so
        // the closest point below is chosen.
        var destination = _underSeaPuzzle.MovingPoints
            .Select(t => t.position)
            .Where(p => Mathf.Abs(Mathf.Abs(p.x) - Mathf.Abs(transform.position.x)) < 2f)
            .Where(p => p.y < transform.position.y - 2f)
            .OrderByDescending(p => p.y)
            .First();
        
        StartCoroutine(Move(destination));
    }
    
    [Button("Move Left")]
    public void MoveLeft()
    {
        if (_moving) return;
        
        CloseConsole();
        
        var hit = Physics2D.Raycast(leftRayCaster.position - new Vector3(0f,5f), Vector2.left, detectDistance,
            LayerMask.GetMask("Platforms","MovingPlatforms"));
        if (hit && hit.transform) return;
        
        // Swaps the axes: y must lie within 2 units and x more than 2 units to the left, and the
        // largest x, the nearest point, wins.
        var destination = _underSeaPuzzle.MovingPoints
            .Select(t => t.position)
            .Where(p => Mathf.Abs(Mathf.Abs(p.y) - Mathf.Abs(transform.position.y)) < 2f)
            .Where(p => p.x < transform.position.x - 2f)
            .OrderByDescending(p => p.x)
            .First();
        
        StartCoroutine(Move(destination));
    }
    
    [Button("Move Right")]
    public void MoveRight()
    {
        if (_moving) return;
        
        CloseConsole();
        
        var hit = Physics2D.Raycast(rightRayCaster.position + new Vector3(0f,5f), Vector2.right, detectDistance,
            LayerMask.GetMask("Platforms","MovingPlatforms"));
        if (hit && hit.transform) return;
        
        // Takes the smallest x more than 2 units to the right, which is the nearest point on that
        // side.
        var destination = _underSeaPuzzle.MovingPoints
            .Select(t => t.position)
            .Where(p => Mathf.Abs(Mathf.Abs(p.y) - Mathf.Abs(transform.position.y)) < 2f)
            .Where(p => p.x > transform.position.x + 2f)
            .OrderBy(p => p.x)
            .First();
        
        StartCoroutine(Move(destination));
    }

    private IEnumerator Move(Vector3 destination)
    {
        _moving = true;
        
        KingVariables._Character.Freeze();
        _buttonActivated.DisableZone();

        // Destroys every NewCrystalArrowController in the scene, inactive ones included, before
        // the trip begins.
        var achievements = FindObjectsOfType<NewCrystalArrowController>(true);
        foreach (var a in achievements)
        {
            a.DestroyObject();
        }
        
        // The camera follows the room instead of the character during the trip and is handed back
        // at the end.
        ProCamera2D.Instance.RemoveCameraTarget(KingVariables._Character.CameraTarget.transform);
        ProCamera2D.Instance.AddCameraTarget(transform, 1f);
        
        CloseConnectedDoors();

        // WaitUntil polls DoorsEnd each frame, so the slide starts only after every assigned door
        // has finished closing.
        yield return new WaitUntil(DoorsEnd);

        // Numeric boundaries stay off during the slide and are recomputed for the new spot
        // afterwards.
        _boundaries.NumericBoundaries.UseNumericBoundaries = false;
        
        // Keeps the King's offset from the room: with the room at (0, 0), the King at (1, -2) and
        // destination (0, 20), kingDestination is (1, 18). Both then move by the same step along
        // the same displacement each frame, so they arrive together.
        var kingDestination = destination + (KingVariables._theKing.transform.position - transform.position);
        while (!Mathf.Approximately(Vector3.Distance(destination, transform.position), 0f))
        {
            var step = speed * Time.deltaTime;
            
            transform.position = Vector2.MoveTowards(transform.position, destination, step);
            KingVariables._theKing.transform.position = Vector2.MoveTowards(KingVariables._theKing.transform.position,
                kingDestination, step);
            
            yield return null;
        }

        // Snapping closes the tiny gap left when Mathf.Approximately ends the loop.
        transform.position = destination;
        KingVariables._theKing.transform.position = kingDestination;
        
        _boundaries.RecalculateTargetBoundaries();
        _boundaries.SetBoundaries();
        _boundaries.NumericBoundaries.UseNumericBoundaries = true;
        
        // Counts completed moves. With EnemiesMovements at 3 the arena runs after moves 3, 6, 9
        // and so on; a value of 0 or less never starts it.
        _underSeaPuzzle.MovementsCount++;

        if (_underSeaPuzzle.EnemiesMovements > 0 &&
            _underSeaPuzzle.MovementsCount % _underSeaPuzzle.EnemiesMovements == 0)
        {
            // Places the arena at the room and resumes it, unfreezing the character so the player
            // can fight; the coroutine then waits until OnAllEnemiesDead clears _arenaRunning.
            _underSeaPuzzle.ArenaSystem.transform.position = transform.position;
            _underSeaPuzzle.ArenaSystem.onEndWave.RemoveAllListeners();
            _underSeaPuzzle.ArenaSystem.onStartWave.AddListener(OnStartWave);
            _underSeaPuzzle.ArenaSystem.ResumeArena();

            KingVariables._Character.UnFreeze();

            _arenaRunning = true;
            yield return new WaitWhile(() => _arenaRunning);
        }

        // The doors reopen only after any arena wave has ended.
        OpenConnectedDoors();
        
        yield return new WaitUntil(DoorsEnd);
        
        ProCamera2D.Instance.RemoveCameraTarget(transform);
        ProCamera2D.Instance.AddCameraTarget(KingVariables._Character.CameraTarget.transform, 1f);
        
        KingVariables._Character.UnFreeze();
        
        _buttonActivated.EnableZone();

        // Cleared last, so no new move can start before control, the camera and the button zone
        // are restored.
        _moving = false;
    }

    /// <summary>
    /// Hooks each wave as it starts, so the death of its last enemy ends the wait in Move.
    /// </summary>
    private void OnStartWave(ArenaSystem arena, ArenaWave wave)
    {
        wave.onAllEnemiesDead.AddListener(OnAllEnemiesDead);
    }

    private void OnAllEnemiesDead(ArenaWave wave)
    {
        // Pauses the arena rather than stopping it, so a later move can resume it.
        _underSeaPuzzle.ArenaSystem.PauseArena();
        _arenaRunning = false;
    }

    /// <summary>
    /// Sends every assigned door to path index 0 without checking neighbours.
    /// </summary>
    private void CloseAllDoors()
    {
        upDoor?.GoToPathIndex(0);
        downDoor?.GoToPathIndex(0);
        leftDoor?.GoToPathIndex(0);
        rightDoor?.GoToPathIndex(0);
    }

    /// <summary>
    /// The rays here sit 3 units sideways, not 5. For each assigned door, a hit on a child of
    /// another MovingRoom that has the facing door sends both doors to path index 1. Otherwise, a
    /// hit tagged DoorRoom moves only this door, and no hit leaves the door alone.
    /// </summary>
    private void OpenConnectedDoors()
    {
        if (upDoor)
        {
            // Passes the door's current position to UpdateOriginalTransformPosition before any
            // GoToPathIndex call, because moving the room may have moved the door since.
            upDoor.UpdateOriginalTransformPosition(upDoor.transform.position);
            
            var hit = Physics2D.Raycast(upRayCaster.position - new Vector3(3f,0f), Vector2.up, detectDistance,
                LayerMask.GetMask("Platforms","MovingPlatforms"));
            if (hit && hit.transform)
            {
                var o = hit.transform.GetComponentInParent<MovingRoom>();
                if (o && o.downDoor)
                {
                    o.downDoor.GoToPathIndex(1);
                    upDoor.GoToPathIndex(1);
                }
                else if (hit.transform.CompareTag("DoorRoom"))
                {
                    upDoor.GoToPathIndex(1);
                }
            }
        }

        if (downDoor)
        {
            downDoor.UpdateOriginalTransformPosition(downDoor.transform.position);
            var hit = Physics2D.Raycast(downRayCaster.position + new Vector3(3f,0f), Vector2.down, detectDistance,
                LayerMask.GetMask("Platforms","MovingPlatforms"));
            if (hit && hit.transform)
            {
                var o = hit.transform.GetComponentInParent<MovingRoom>();
                if (o && o.upDoor)
                {
                    o.upDoor.GoToPathIndex(1);
                    downDoor.GoToPathIndex(1);
                }
                else if (hit.transform.CompareTag("DoorRoom"))
                {
                    downDoor.GoToPathIndex(1);
                }
            }
        }

        if (leftDoor)
        {
            leftDoor.UpdateOriginalTransformPosition(leftDoor.transform.position);
            var hit = Physics2D.Raycast(leftRayCaster.position - new Vector3(0f,3f), Vector2.left, detectDistance,
                LayerMask.GetMask("Platforms","MovingPlatforms"));
            if (hit && hit.transform)
            {
                var o = hit.transform.GetComponentInParent<MovingRoom>();
                if (o && o.rightDoor)
                {
                    o.rightDoor.GoToPathIndex(1);
                    leftDoor.GoToPathIndex(1);
                }
                else if (hit.transform.CompareTag("DoorRoom"))
                {
                    leftDoor.GoToPathIndex(1);
                }
            }
        }

        if (rightDoor)
        {
            rightDoor.UpdateOriginalTransformPosition(rightDoor.transform.position);
            var hit = Physics2D.Raycast(rightRayCaster.position + new Vector3(0f,3f), Vector2.right, detectDistance,
                LayerMask.GetMask("Platforms","MovingPlatforms"));
            if (hit && hit.transform)
            {
                var o = hit.transform.GetComponentInParent<MovingRoom>();
                if (o && o.leftDoor)
                {
                    o.leftDoor.GoToPathIndex(1);
                    rightDoor.GoToPathIndex(1);
                }
                else if (hit.transform.CompareTag("DoorRoom"))
                {
                    rightDoor.GoToPathIndex(1);
                }
            }
        }
    }

    /// <summary>
    /// Works like OpenConnectedDoors but sends the same door pairs to path index 0, and it does not
    /// refresh the doors' original positions.
    /// </summary>
    private void CloseConnectedDoors()
    {
        if (upDoor)
        {
            var hit = Physics2D.Raycast(upRayCaster.position - new Vector3(3f,0f), Vector2.up, detectDistance,
                LayerMask.GetMask("Platforms","MovingPlatforms"));
            if (hit && hit.transform)
            {
                var o = hit.transform.GetComponentInParent<MovingRoom>();
                if (o && o.downDoor)
                {
                    o.downDoor.GoToPathIndex(0);
                    upDoor.GoToPathIndex(0);
                }
                else if (hit.transform.CompareTag("DoorRoom"))
                {
                    upDoor.GoToPathIndex(0);
                }
            }
        }

        if (downDoor)
        {
            var hit = Physics2D.Raycast(downRayCaster.position + new Vector3(3f,0f), Vector2.down, detectDistance,
                LayerMask.GetMask("Platforms","MovingPlatforms"));
            if (hit && hit.transform)
            {
                var o = hit.transform.GetComponentInParent<MovingRoom>();
                if (o && o.upDoor)
                {
                    o.upDoor.GoToPathIndex(0);
                    downDoor.GoToPathIndex(0);
                }
                else if (hit.transform.CompareTag("DoorRoom"))
                {
                    downDoor.GoToPathIndex(0);
                }
            }
        }

        if (leftDoor)
        {
            var hit = Physics2D.Raycast(leftRayCaster.position - new Vector3(0f,3f), Vector2.left, detectDistance,
                LayerMask.GetMask("Platforms","MovingPlatforms"));
            if (hit && hit.transform)
            {
                var o = hit.transform.GetComponentInParent<MovingRoom>();
                if (o && o.rightDoor)
                {
                    o.rightDoor.GoToPathIndex(0);
                    leftDoor.GoToPathIndex(0);
                }
                else if (hit.transform.CompareTag("DoorRoom"))
                {
                    leftDoor.GoToPathIndex(0);
                }
            }
        }

        if (rightDoor)
        {
            var hit = Physics2D.Raycast(rightRayCaster.position + new Vector3(0f,3f), Vector2.right, detectDistance,
                LayerMask.GetMask("Platforms","MovingPlatforms"));
            if (hit && hit.transform)
            {
                var o = hit.transform.GetComponentInParent<MovingRoom>();
                if (o && o.leftDoor)
                {
                    o.leftDoor.GoToPathIndex(0);
                    rightDoor.GoToPathIndex(0);
                }
                else if (hit.transform.CompareTag("DoorRoom"))
                {
                    rightDoor.GoToPathIndex(0);
                }
            }
        }
    }

    /// <summary>
    /// True once each assigned door reports EndReached; unassigned doors count as done, so a room
    /// with no doors passes at once.
    /// </summary>
    private bool DoorsEnd()
    {
        return (!upDoor || upDoor.EndReached) && (!downDoor || downDoor.EndReached) && 
               (!leftDoor || leftDoor.EndReached) && (!rightDoor || rightDoor.EndReached);
    }

    /// <summary>
    /// Closes the console first, which unfreezes the character, then reloads the active scene by
    /// name.
    /// </summary>
    private void ResetPuzzle()
    {
        CloseConsole();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
