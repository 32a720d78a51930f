/*
 * Drives one breakable glass platform through break, wait and respawn phases in coroutines,
 * playing feedbacks at each step. Its Alive or Broken state is public so other code, such as the
 * floor damage controller, can skip broken platforms. The inner collider is switched on briefly
 * after each respawn.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

public class MechaGlassPlatformController : MonoBehaviour
{
    public enum GlassState {
        Alive,
        Broken,
    }

    [SerializeField] private GlassState glassCurrentState;
    [SerializeField] private BoxCollider2D innerCollider2D;
    public Transform kingTpPosition;
    [SerializeField] private MMFeedbacks crackFeedbacks;
    [SerializeField] private MMFeedbacks breakFeedbacks;
    [SerializeField] private MMFeedbacks respawnFeedbacks;

    /// <summary>
    /// Writes go straight to the serialized field that the coroutines also set.
    /// </summary>
    public GlassState GlassCurrentState { get => glassCurrentState; set => glassCurrentState = value; }

    /// <summary>
    /// Leaves the state as it is at the start; it only returns to Alive after the wait.
    /// </summary>
    public void DestroyGlassPlatform( float respawnTime) {
        StartCoroutine(DestroyGlassPlatformCoroutine(respawnTime));
    }

    private IEnumerator DestroyGlassPlatformCoroutine(float respawnTime)
    {
        breakFeedbacks.Play(true);
        yield return new WaitForSeconds(respawnTime);
        glassCurrentState = GlassState.Alive;
        respawnFeedbacks.Play(true);
        // The inner collider turns on 0.75 s after respawn and stays on for 0.25 s, then ends
        // disabled.
        yield return new WaitForSeconds(0.75f);
        innerCollider2D.enabled = true;
        yield return new WaitForSeconds(0.25f);
        innerCollider2D.enabled = false;
    }

    public void CrackAndDestroyGlassPlatform( float respawnTime) {
        StartCoroutine(CrackAndDestroyGlassPlatformCoroutine(respawnTime));
    }

    /// <summary>
    /// Marks Broken at once, so floor checks exclude it right away. With respawnTime 3 it is Alive
    /// again at 3.2 s, and its collider is on from 3.95 s to 4.2 s.
    /// </summary>
    private IEnumerator CrackAndDestroyGlassPlatformCoroutine(float respawnTime)
    {
        GlassCurrentState = GlassState.Broken;
        crackFeedbacks.Play(true);
        yield return new WaitForSeconds(0.2f);
        breakFeedbacks.Play(true);
        yield return new WaitForSeconds(respawnTime);
        glassCurrentState = GlassState.Alive;
        respawnFeedbacks.Play(true);
        yield return new WaitForSeconds(0.75f);
        innerCollider2D.enabled = true;
        yield return new WaitForSeconds(0.25f);
        innerCollider2D.enabled = false;
    }
}
