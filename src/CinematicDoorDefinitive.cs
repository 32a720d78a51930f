/*
 * Plays a camera cinematic after a short delay, either when the player enters this trigger or when
 * ActiveFreezeTime is called, and can also ramp the game's time scale down to zero while it plays.
 * ActiveTimeCoroutine does the reverse: it ramps time back to one, makes the camera follow scaled
 * time again and destroys the camera collider objects. CanSave records a flag under a key built
 * from the parent object's name and the active scene's name.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CinematicDoorDefinitive : MonoBehaviour
{
    [SerializeField] private float timeBeforeCinematicStart = 0.5f;
    [SerializeField] private ProCamera2DCinematics cinematicDoor;
    [SerializeField] private ProCamera2D camera2D;
    [SerializeField] private bool StopTime;
    [SerializeField] private bool save;
    [SerializeField] private GameObject[] collidersCamera;
    [SerializeField] private bool dontUseCollider;


    // ReSharper disable Unity.PerformanceAnalysis
    private void Start()
    {
        // The value set in the Inspector is replaced by the shared ProCamera2D instance.
        camera2D = ProCamera2D.Instance;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (dontUseCollider) return;
        if (other.CompareTag("Player"))
        {
            ActiveFreezeTime();
        }
    }

    public void ActiveFreezeTime()
    {
        StartCoroutine(FreezeTime());
    }

    private IEnumerator FreezeTime()
    {
        // This delay is measured in scaled time, and it runs before any slowdown starts.
        yield return new WaitForSeconds(timeBeforeCinematicStart);
        cinematicDoor.Play();
        if (StopTime)
        {
            // Keeps the camera moving once the time scale reaches zero.
            camera2D.IgnoreTimeScale = true;
            // The step uses unscaled time because scaled delta time shrinks toward zero as the
            // scale drops. At 60 frames per second each step is about 0.083, so the ramp takes
            // roughly 0.2 real seconds.
            for (var i = 0.0f; i <= 1.0f; i += Time.unscaledDeltaTime / 0.2f)
            {
                Time.timeScale = Mathf.Lerp(1.0f, 0.0f, i);
                yield return null; // return here next frame
            }

            Time.timeScale = 0.0f; // to prevent inaccuracies make sure to finally settimeScale to 0
        }
    }

    public void ActiveTimeCoroutine()
    {
        StartCoroutine(ActiveTime());
    }

    private IEnumerator ActiveTime()
    {
        for (var i = 0.0f; i <= 1.0f; i += Time.unscaledDeltaTime / 0.2f)
        {
            Time.timeScale = Mathf.Lerp(0.0f, 1.0f, i);
            yield return null; // return here next frame
        }

        Time.timeScale = 1.0f; // to prevent inaccuracies make sure to finally settimeScale to 1
        camera2D.IgnoreTimeScale = false;
        DestroyThisObject();
    }

    public void DestroyThisObject()
    {
        foreach (var collider in collidersCamera)
        {
            Destroy(collider);
        }
    }

    public void CanSave()
    {
        if (!save) return;
        // The key is the parent name followed directly by the scene name, with no separator. A
        // parent "Door" in scene "Level1" gives "DoorLevel1".
        ESAsync.Save(transform.parent.gameObject.name + SceneManager.GetActiveScene().name, false);
        print("ES3 Save: " + transform.parent.gameObject.name + SceneManager.GetActiveScene().name);
    }
}
