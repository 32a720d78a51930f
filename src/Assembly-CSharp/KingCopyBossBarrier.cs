/*
 * Moves a barrier back and forth between two points at Speed units per second, and plays an
 * animation before removing it. TopLimit, BotLimit and Speed are set from outside and must be in
 * place before Start runs. Start picks the first target, and Update steps toward it and switches
 * targets on arrival.
 */
using System;
using MoreMountains.Feedbacks;
using UnityEngine;

public class KingCopyBossBarrier : MonoBehaviour
{
  private static readonly int AnimatorDestroy = Animator.StringToHash("Destroy");
  [SerializeField]
  private MMFeedbacks startFeedbacks;
  [SerializeField]
  private MMFeedbacks destroyFeedbacks;
  private Animator _animator;
  private Vector2 _currentTarget;

  public Vector2 TopLimit { get; set; }

  public Vector2 BotLimit { get; set; }

  public float Speed { get; set; }

  private void Awake() {
    this._animator = this.GetComponent<Animator>();
  }

  private void Start() {
    // Heads first for the farther limit. For example, 3 units from the top and 1 from the bottom
    // means it starts toward the top. On a tie it heads for the bottom.
    if ((double) Vector2.Distance((Vector2) this.transform.position, this.TopLimit) > (double) Vector2.Distance((Vector2) this.transform.position, this.BotLimit))
      this._currentTarget = this.TopLimit;
    else
      this._currentTarget = this.BotLimit;
    if (!((UnityEngine.Object) this.startFeedbacks != (UnityEngine.Object) null))
      return;
    this.startFeedbacks.PlayFeedbacks();
  }

  private void Update() {
    // MoveTowards never overshoots, so the barrier lands exactly on its target and the
    // Approximately checks below can see that it has arrived.
    this.transform.position = (Vector3) Vector2.MoveTowards((Vector2) this.transform.position, this._currentTarget, this.Speed * Time.deltaTime);
    if (Mathf.Approximately(Vector2.Distance((Vector2) this.transform.position, this.TopLimit), 0.0f)) {
      this._currentTarget = this.BotLimit;
    }
    else {
      if (Mathf.Approximately(Vector2.Distance((Vector2) this.transform.position, this.BotLimit), 0.0f))
        this._currentTarget = this.TopLimit;
    }
  }

  public void DestroyObject() {
    this._animator.SetTrigger(KingCopyBossBarrier.AnimatorDestroy);
    if ((UnityEngine.Object) this.destroyFeedbacks != (UnityEngine.Object) null)
      this.destroyFeedbacks.PlayFeedbacks();
    // The 0.75 second delay lets the Destroy animation and the feedbacks play before the object is
    // removed.
    UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject, 0.75f);
  }
}
