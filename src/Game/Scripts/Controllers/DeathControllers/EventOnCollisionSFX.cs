/*
 * Switches between two feedback sets as a named target enters or leaves this object's trigger or
 * collider. Entry plays inFeedbacks and stops outFeedbacks, and exit does the reverse. Each
 * contact starts IfCanPlayFeedback, which waits out the target's temporary invulnerability before
 * acting. isPlaying records the last side played, so repeats of the same side are ignored. On a
 * Corgi respawn event the out set is replayed and the collider re-enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;


public class EventOnCollisionSFX : MonoBehaviour, Respawnable, MMEventListener<CorgiEngineEvent>
{
    public bool resetOnPlayerDeath = true;
    public float timeCheckKingTemporaryInvulnerable = 0.5f;
    public string gameObjectNameTarget = "The King";
    public string gameObjectTagTarget = "Player";

    [SerializeField] private List<MMFeedbacks> inFeedbacks;
    [SerializeField] private List<MMFeedbacks> outFeedbacks;

    /// <summary>
    /// Gates every switch in IfCanPlayFeedback and is exposed as EnableSceneTransition.
    /// </summary>
    private bool _enableChangeFeedBacks = true;
    private bool isActive = true;
    private bool isPlaying;

    public bool EnableSceneTransition
    {
        get => _enableChangeFeedBacks;
        set => _enableChangeFeedBacks = value;
    }

    public bool IsActive
    {
        get => isActive;
        set => isActive = value;
    }

    #region UnityMonobehaviours

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Matches by GameObject name here. The tag and Health checks come later, in the coroutine.
        if (isActive && other.gameObject.name == gameObjectNameTarget)
            StartCoroutine(IfCanPlayFeedback(other.gameObject, true, inFeedbacks, outFeedbacks));
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (isActive && other.gameObject.name == gameObjectNameTarget)
            StartCoroutine(IfCanPlayFeedback(other.gameObject, true, inFeedbacks, outFeedbacks));
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (isActive && other.gameObject.name == gameObjectNameTarget)
            StartCoroutine(IfCanPlayFeedback(other.gameObject, false, outFeedbacks, inFeedbacks));
    }

    private void OnCollisionExit2D(Collision2D other)
    {
        if (isActive && other.gameObject.name == gameObjectNameTarget)
            StartCoroutine(IfCanPlayFeedback(other.gameObject, false, outFeedbacks, inFeedbacks));
    }

    private void Reset()
    {
        inFeedbacks.ForEach(mmFeedbacks => { mmFeedbacks?.StopFeedbacks(); });
    }

    #endregion

    #region IEnum

    IEnumerator IfCanPlayFeedback(GameObject other, bool isEnter, List<MMFeedbacks> playFeedBacks,
        List<MMFeedbacks> stopFeedbacks)
    {
        // The target is checked 0.1 s after the contact, not at it.
        yield return new WaitForSeconds(0.1f);
        
        var canPlayFeedBacks = false;

        if (other.CompareTag(gameObjectTagTarget) && other.GetComponent<Health>() &&
            !other.GetComponent<Health>().TemporaryInvulnerable)
        {
            canPlayFeedBacks = true;
        }
        else if (other.CompareTag(gameObjectTagTarget) && other.GetComponent<Health>())
        {
            // While the target is invulnerable, this polls every
            // timeCheckKingTemporaryInvulnerable seconds. On entry it waits for the target's
            // position to lie inside this collider, and on exit for it to lie outside. If
            // invulnerability ends first, the loop exits with nothing played.
            while (other.GetComponent<Health>().TemporaryInvulnerable)
            {
                yield return new WaitForSeconds(timeCheckKingTemporaryInvulnerable);

                var overlapPoint = GetComponent<Collider2D>().OverlapPoint(other.transform.position);

                if (isEnter ? overlapPoint : !overlapPoint)
                {
                    canPlayFeedBacks = true;
                    break;
                }
            }
        }

        // Example: two entries in a row play inFeedbacks once, because isPlaying is already true
        // on the second.
        if (canPlayFeedBacks && isPlaying != isEnter && _enableChangeFeedBacks)
        {
            isPlaying = isEnter;

            // The opposite set is stopped before this set plays, and null list entries are
            // skipped.
            stopFeedbacks.ForEach(mmFeedbacks => { mmFeedbacks?.StopFeedbacks(); });
            playFeedBacks.ForEach(pFeedBack =>
            {
                pFeedBack?.Initialization();
                pFeedBack?.PlayFeedbacks();
            });
        }
    }

    #endregion

    #region Functions

    public void OnMMEvent(CorgiEngineEvent eventType)
    {
        // Only the Respawn event acts, and only while resetOnPlayerDeath is set.
        if (eventType.EventType == CorgiEngineEventTypes.Respawn && resetOnPlayerDeath)
        {
            outFeedbacks.ForEach(outFeedback =>
            {
                outFeedback?.Initialization();
                outFeedback?.PlayFeedbacks();
            });
            GetComponent<Collider2D>().enabled = true;
            inFeedbacks.ForEach(mmFeedbacks => { mmFeedbacks?.StopFeedbacks(); });
        }
    }

    public void OnPlayerRespawn(CheckPoint checkpoint, Character player)
    {
    }

    protected virtual void OnEnable()
    {
        // OnMMEvent receives events only between enable and disable.
        this.MMEventStartListening<CorgiEngineEvent>();
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening<CorgiEngineEvent>();
    }

    public void SetResetOnPlayerDeath(bool reset)
    {
        resetOnPlayerDeath = reset;
    }

    public void StopFeedbacks()
    {
        inFeedbacks.ForEach(mmFeedbacks => { mmFeedbacks?.StopFeedbacks(); });
    }

    #endregion
}
