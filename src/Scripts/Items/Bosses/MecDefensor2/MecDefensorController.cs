/*
 * Opens a protective shield when the player comes near and closes it when they leave; a
 * light-arrow hit breaks it for a recovery period. Update reads `_playerIsNear`, which
 * OnControllerEnter sets and NoAction clears, and starts OpenShield or CloseShield only when no
 * other transition is running. Each of those coroutines clears its own handle when it finishes.
 * LightArrowImpact stops any running transition and starts BrokeShield, which freezes flight
 * speed, waits `shieldRecoveryTime`, then restores the speed and clears `_shieldBroken`. On death,
 * every coroutine and feedback is stopped.
 */
using System.Collections;
using UnityEngine;

public class MecDefensorController : IController
{
    [Header("Configuration")]
    [SerializeField] private float shieldRecoveryTime;

    [Header("References")]
    [SerializeField] private Animator animator;
    [SerializeField] private MecDefensorShield shield;

    [Header("Feedbacks")]
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks openingFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks openFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks closingFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks brokeshieldFeedbacks;

    /// <summary>
    /// Hashed once so that every SetInteger call skips the string lookup. Values written here are 1
    /// then 4 while opening, 2 then 0 while closing, 3 while broken, and 0 after recovery.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private MoreMountains.CorgiEngine.Health _health;
    /// <summary>
    /// A non-null open or close handle works as a busy flag: Update starts no new transition while
    /// either is set.
    /// </summary>
    private Coroutine _openShield;
    private Coroutine _closeShield;
    private Coroutine _brokeShield;
    private bool _playerIsNear;
    private bool _shieldIsOpen;
    private bool _shieldBroken;

    protected override void Awake()
    {
        base.Awake();
        _health = GetComponent<MoreMountains.CorgiEngine.Health>();
        _health.OnDeath += OnDeath;
    }

    /// <summary>
    /// Detenemos la corrutina y apagamos todos los feedbacks activos
    /// </summary>
    private void OnDeath()
    {
        StopAllCoroutines();           
        openingFeedbacks?.StopFeedbacks();
        openFeedbacks?.StopFeedbacks();
        closingFeedbacks?.StopFeedbacks();
        brokeshieldFeedbacks?.StopFeedbacks();
    }

    public override void OnControllerEnter()
    {
        _playerIsNear = true;
    }

    public override void NoAction()
    {
        // Nearness is cleared only when the king's health is not temporarily invulnerable, so the
        // shield stays open during that window.
        if (_playerIsNear && !KingVariables._health.TemporaryInvulnerable)
            _playerIsNear = false;
    }

    protected override void Update()
    {
        // The guards stop a second coroutine from stacking: opening needs an intact, closed shield
        // and no transition in progress.
        if (_playerIsNear && !_shieldBroken && !_shieldIsOpen && _openShield == null && _closeShield == null)
            _openShield = StartCoroutine(OpenShield());

        // Mirrors the opening guard, so closing waits until any opening has finished and the
        // shield is marked open.
        if (!_playerIsNear && !_shieldBroken && _shieldIsOpen && _openShield == null && _closeShield == null)
            _closeShield = StartCoroutine(CloseShield());
    }

    public void LightArrowImpact()
    {
        // Ignoring hits while broken keeps a second arrow from restarting the recovery timer.
        if (_shieldBroken)
            return;
        if (_openShield != null)
        {
            StopCoroutine(_openShield);
            _openShield = null;
        }
        if (_closeShield != null)
        {
            StopCoroutine(_closeShield);
            _closeShield = null;
        }
        // Runs whether the shield was open, opening or closed.
        _brokeShield = StartCoroutine(BrokeShield());
    }

    private IEnumerator OpenShield()
    {
        _health.Invulnerable = true;
        openingFeedbacks?.PlayFeedbacks();
        shield.OpenShield();

        // The shield is marked open only after this wait and the switch to status 4, so Update
        // cannot start a close in the middle of the opening.
        yield return AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 1);

        animator.SetInteger(AnimatorStatus, 4);

        openFeedbacks?.PlayFeedbacks();
        _shieldIsOpen = true;
        // Clearing the handle lets Update consider the next transition.
        _openShield = null;
    }

    private IEnumerator CloseShield()
    {
        // Vulnerability returns as soon as closing starts, not when the animation ends.
        _health.Invulnerable = false;
        openFeedbacks?.StopFeedbacks();
        openingFeedbacks?.StopFeedbacks();
        closingFeedbacks?.PlayFeedbacks();
        shield.CloseShield();

        yield return AnimatorUtilities.SetIntAndWait(animator, 0, AnimatorStatus, 2);
        animator.SetInteger(AnimatorStatus, 0);

        _shieldIsOpen = false;
        _closeShield = null;
    }

    private IEnumerator BrokeShield()
    {
        // Set first so that both Update and LightArrowImpact leave the shield alone for the whole
        // recovery.
        _shieldBroken = true;
        _health.Invulnerable = false;
        _shieldIsOpen = false;
        openingFeedbacks?.StopFeedbacks();

        brokeshieldFeedbacks?.PlayFeedbacks();
        shield.CloseShield();

        animator.SetInteger(AnimatorStatus, 3);

        // The current speed is saved before it is zeroed, so the same value can be restored after
        // the wait.
        float normalFlyspeed = GetComponent<MoreMountains.CorgiEngine.CharacterFly>().FlySpeed;
        GetComponent<MoreMountains.CorgiEngine.CharacterFly>().FlySpeed = 0f;

        yield return new WaitForSeconds(shieldRecoveryTime);

        brokeshieldFeedbacks?.StopFeedbacks();

        GetComponent<MoreMountains.CorgiEngine.CharacterFly>().FlySpeed = normalFlyspeed;

        animator.SetInteger(AnimatorStatus, 0);

        // Because `_shieldIsOpen` is already false, Update reopens the shield on the next frame if
        // the player is still near.
        _shieldBroken = false;
    }
}
