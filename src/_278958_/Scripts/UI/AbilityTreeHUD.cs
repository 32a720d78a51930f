/*
 * Runs a skill-tree screen. Each frame it switches view modes, zooms, pans, sizes the crosshair,
 * handles input, and refreshes the tooltip and stat text, in that order. Navigation mode selects
 * nodes by stick direction from the crosshair and pans the tree so the chosen node is centred.
 * FreeLook pans freely inside clamped bounds. Reset waits for a confirm or cancel to wipe perks.
 * UnlockAnimation is held by a coroutine while a path lock breaks. OnEnable restores the view,
 * selects the saved last perk and applies three saved path locks. All motion uses unscaled time,
 * so it keeps running when the time scale is zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class AbilityTreeHUD : MonoBehaviour
{
    [Header("FreeLook Mode Settings")] 
    [SerializeField] private float freeLookZoomSpeed;
    /// <summary>
    /// Uniform scale target for zoomObject in FreeLook; Move also divides the pan clamp bounds by
    /// it.
    /// </summary>
    [SerializeField] private float freeLookZoom;
    [SerializeField] private float freeLookMoveSpeed;
    
    [Header("Navigation Mode Settings")]    
    [SerializeField] private float navigationZoomSpeed;
    /// <summary>
    /// Scale applied at once on enable, and the target that Navigation and UnlockAnimation zoom
    /// back to.
    /// </summary>
    [SerializeField] private float navigationZoom;
    /// <summary>
    /// Pan speed used while _focusing after leaving FreeLook; Crosshair also uses it as its scaling
    /// rate.
    /// </summary>
    [SerializeField] private float navigationFocusMoveSpeed;
    /// <summary>
    /// Pan speed toward a newly selected node during normal navigation.
    /// </summary>
    [SerializeField] private float navigationMoveSpeed;
    
    /// <summary>
    /// Crosshair scale in FreeLook; in Navigation the small, mid or big size is chosen from the
    /// selected node's name.
    /// </summary>
    [SerializeField] private float crosshairSize = 1;
    [SerializeField] private float smallCrosshairSize = 1;
    [SerializeField] private float midCrosshairSize = 2;
    [SerializeField] private float bigCrosshairSize = 3;

    [Header("Paths Locks")] 
    [SerializeField] private Vector2 unlockAnimationPosition;
    [SerializeField] private Animator arrowPathLock;
    /// <summary>
    /// These nodes stay disabled and non-interactable until the matching ability save flag is set;
    /// the blood and damage arrays follow the same rule.
    /// </summary>
    [SerializeField] private AbilityTreeNode[] arrowPathNodes;
    [SerializeField] private Animator bloodPathLock;
    [SerializeField] private AbilityTreeNode[] bloodPathNodes;
    [SerializeField] private Animator damagePathLock;
    [SerializeField] private AbilityTreeNode[] damagePathNodes;

    [Header("ToolTip Settings")]
    [SerializeField, TextArea(5, 50), InfoBox("PLACEHOLDERS\n #0# -> Descripcion\n #1# -> Coste\n #2# -> Disponibilidad")] private string toolTipTemplate;
    /// <summary>
    /// Cost pips; ToolTip shows as many as the selected perk's cost, up to three.
    /// </summary>
    [SerializeField] private GameObject cost1;
    [SerializeField] private GameObject cost2;
    [SerializeField] private GameObject cost3;
    /// <summary>
    /// Shown only while the selected perk is acquired.
    /// </summary>
    [SerializeField] private GameObject equipped;
    
    [Header("References")]
    [SerializeField] private RectTransform zoomObject;
    [SerializeField] private RectTransform tree;
    [SerializeField] private RectTransform crosshair;
    [SerializeField] private TMP_Text toolTip;
    [SerializeField] private TMP_Text toolTipTitle;
    [SerializeField] private TMP_Text toolTipResetPerks;
    [SerializeField] private TMP_Text abilityPointsUsed;
    [SerializeField] private TMP_Text abilityPointsLeft;
    [SerializeField] private TMP_Text darkMatterAmount;
    [SerializeField] private TMP_Text darkMatterPercent;
    [SerializeField] private TMP_Text meleeDamageText;
    [SerializeField] private TMP_Text rangedDamageText;
    [SerializeField] private TMP_Text critRateText;
    [SerializeField] private TMP_Text critDamageText;
    [SerializeField] private TMP_Text bloodCostText;
    [SerializeField] private GameObject resetPerks;
    [SerializeField] private GameObject popUpFirstTimeSkills;
    /// <summary>
    /// Shown whenever the player is not in the throne; Mode hides it and shows resetPerks
    /// otherwise.
    /// </summary>
    [SerializeField] private GameObject  WarningOnlyThrone;

    [Header("Skill Feedbacks")] 
    [field: SerializeField] private MMFeedbacks switchToFreeLookModeFeedbacks;
    [field: SerializeField] private MMFeedbacks switchToNavigationModeFeedbacks;
    [field: SerializeField] private MMFeedbacks switchToResetModeFeedbacks;
    [field: SerializeField] private MMFeedbacks openPopUpResetSkillFeedbacks;
    [field: SerializeField] private MMFeedbacks cancelResetModeFeedbacks;
    [field: SerializeField] private MMFeedbacks legendFeedbacks;

    private enum ViewMode { FreeLook, Navigation, Reset, UnlockAnimation } 
    private ViewMode _currentMode;
    /// <summary>
    /// Mode to return to when the Reset prompt is confirmed or cancelled.
    /// </summary>
    private ViewMode _modeFromReset;
    /// <summary>
    /// Lets Move detect the first frame of a mode change; OnEnable sets it to FreeLook so the
    /// opening frame counts as one.
    /// </summary>
    private ViewMode _lastFrameMode = ViewMode.Navigation;
    
    private Player _player;
    private AbilityTreeNode _nodeTarget;
    private AbilityTreeNode[] _treeNodes;
    /// <summary>
    /// Filled by FindAvailableNodes with keys 0, 45, ..., 315 degrees, one closest node (or null)
    /// per direction.
    /// </summary>
    private readonly Dictionary<float, AbilityTreeNode> _availableNodes = new(8);
    /// <summary>
    /// Anchored position the tree pans toward in Navigation; it is the negated node offset from
    /// CalculateTargetPosition.
    /// </summary>
    private Vector2 _navigationTarget;
    
    private float _currentZoom = 1f;
    private float _currentCrosshairSize = 1;
    /// <summary>
    /// True only during the first Update after enabling, so Move keeps the node chosen in OnEnable.
    /// </summary>
    private bool _justOpened;
    /// <summary>
    /// Set on the frame Mode switches modes, so the same press of action 16 that leaves FreeLook
    /// doesn't also trigger Interact in HandleInput.
    /// </summary>
    private bool _justModeSwitched;
    /// <summary>
    /// Set when returning from FreeLook; it selects the faster focus pan speed and holds Zoom still
    /// until the pan reaches its target.
    /// </summary>
    private bool _focusing;
    /// <summary>
    /// Cleared for 0.35 s by FindNodeDelay so a held stick steps between nodes at a steady rate.
    /// </summary>
    private bool _canSelectNode = true;

    /// <summary>
    /// Localized strings with a #0# placeholder, read in OnEnable and filled every frame by Texts.
    /// </summary>
    private string _AbilityPointUsedTextTemplate;
    private string _AbilityPointLeftTextTemplate;
    
    private static readonly int AnimatorLockBroken = Animator.StringToHash("LockBroken");
    private static readonly int AnimatorLockBreak = Animator.StringToHash("LockBreak");

    /// <summary>
    /// Runs after the first OnEnable, so _treeNodes is already filled. In this scene the selection
    /// is forced to the Start perk instead of the saved last perk, and the tree jumps there without
    /// panning.
    /// </summary>
    private void Start()
    {
        _player = ReInput.players.GetPlayer(0);
        
        if(SceneManager.GetActiveScene().name == "BossRushPreFightRoom") {
            var perk = _treeNodes.First(node => node.PerkId == KingPerks.PerkId.Start);
            if (perk == null)
                perk = _treeNodes
                    .Where(node => node.Perk.Acquired)
                    .OrderBy(node => Vector3.Distance(crosshair.position, node.transform.position))
                    .First();
            
            // Selection order used throughout: set the EventSystem selection, clear the old node's
            // flag, flag the new one, then store it as the target.
            EventSystem.current.SetSelectedGameObject(perk.gameObject);
            if (_nodeTarget != null) _nodeTarget.Selected = false;
            perk.Selected = true;
            _nodeTarget = perk;

            _navigationTarget = CalculateTargetPosition(perk);
            tree.anchoredPosition = _navigationTarget;
        }
    }

    /// <summary>
    /// Runs each time the screen opens. It restores Navigation at full navigation zoom, centres on
    /// a node and reapplies the path locks.
    /// </summary>
    private void OnEnable()
    {
        // The node list is gathered once, including inactive children, and reused on later
        // openings.
        if (_treeNodes == null || _treeNodes.Length == 0)
            _treeNodes = GetComponentsInChildren<AbilityTreeNode>(true);

        // The mode mismatch makes Move treat the first frame as a return from FreeLook, but
        // _justOpened stops that branch from reselecting by distance.
        _lastFrameMode = ViewMode.FreeLook;
        _currentMode = ViewMode.Navigation;
        _currentZoom = navigationZoom;
        _justOpened = true;
        _justModeSwitched = false;
        _canSelectNode = true;
        // Zoom is set instantly on open rather than animated.
        zoomObject.localScale = new Vector3(navigationZoom, navigationZoom, 1);
        tree.anchoredPosition = Vector2.zero;

        if (_nodeTarget)
        {
            _nodeTarget.Selected = false;
            _nodeTarget = null;
        }
        
        // Hides the reset confirmation in case the screen was closed while it was open.
        toolTipResetPerks.gameObject.SetActive(false);

        // Templates are read on every enable, so each opening uses the current localized text.
        if (abilityPointsUsed.TryGetComponent<TMProLocalizable>(out var localizable)) {
            _AbilityPointUsedTextTemplate = Localization.GetLocalizedString(localizable.GetStringId());
        }

        if (abilityPointsLeft.TryGetComponent<TMProLocalizable>(out localizable)) {
            _AbilityPointLeftTextTemplate = Localization.GetLocalizedString(localizable.GetStringId());
        }

        // Every node is made interactable first; CheckPathLocks then turns the locked paths off
        // again, so it must run after this.
        foreach (var node in _treeNodes) node.Selectable.interactable = true;
        // Focuses the last perk acquired, as saved; with no saved value the Start perk is used.
        var focusPerk = ESAsync.Load<KingPerks.PerkId>("Perks.LastPerkAcquired", KingPerks.PerkId.Start);
        var perk = _treeNodes.FirstOrDefault(node => node.PerkId == focusPerk);
        // If the saved perk matches no node, the acquired node nearest the crosshair is selected
        // instead.
        if (perk == null)
            perk = _treeNodes
                .Where(node => node.Perk.Acquired)
                .OrderBy(node => Vector3.Distance(crosshair.position, node.transform.position))
                .First();
        
        EventSystem.current.SetSelectedGameObject(perk.gameObject);
        if (_nodeTarget != null) _nodeTarget.Selected = false;
        perk.Selected = true;
        _nodeTarget = perk;

        // Applied directly, so the view opens already centred on the perk.
        _navigationTarget = CalculateTargetPosition(perk);
        tree.anchoredPosition = _navigationTarget;

        CheckPathLocks();
    }

    /// <summary>
    /// Releases the pause lock that a Reset prompt may have set, in case the screen closes during
    /// the prompt.
    /// </summary>
    private void OnDisable()
    {
        GameManager.Instance.CantUnPause = false;
    }

    /// <summary>
    /// The order matters: Mode must run before Move and HandleInput so they see this frame's mode
    /// and _justModeSwitched. The one-frame flags are cleared only after every step has read them.
    /// </summary>
    private void Update()
    {
        Mode();
        Zoom();
        Move();
        Crosshair();
        HandleInput();
        ToolTip();
        Texts();

        _lastFrameMode = _currentMode;
        _justOpened = false;
        _justModeSwitched = false;
    }

    /// <summary>
    /// Each of the three paths depends on an ability flag and an "unlocked" flag. With the ability
    /// but no unlocked flag, the flag is saved and the break animation plays once. On later
    /// openings the lock animator jumps straight to its broken state. Without the ability, the
    /// path's nodes are disabled.
    /// </summary>
    private void CheckPathLocks()
    {
        if (ESAsync.Load("HaveLightArrow", false)) {
            if (ESAsync.Load("AbilityTreeHUD.ArrowPathUnlocked", false)) {
                arrowPathLock.SetBool(AnimatorLockBroken, true);
                foreach (var node in arrowPathNodes) {
                    node.enabled = true;
                    node.Selectable.interactable = true;
                }
            } else {
                // Saved before the animation starts, so closing the screen mid-animation doesn't
                // replay it next time.
                ESAsync.Save("AbilityTreeHUD.ArrowPathUnlocked", true);
                StartCoroutine(UnlockPathAnimation(arrowPathLock, arrowPathNodes));
            }
        } else {
            // Disabled, non-interactable nodes are skipped by FindClosestNode and by the
            // nearest-node search in Move.
            foreach (var node in arrowPathNodes) {
                node.enabled = false;
                node.Selectable.interactable = false;
            }
        }
        
        if (ESAsync.Load<bool>("HaveLifeSteal", false)) {
            if (ESAsync.Load("AbilityTreeHUD.BloodPathUnlocked", false)) {
                bloodPathLock.SetBool(AnimatorLockBroken, true);
                foreach (var node in bloodPathNodes) {
                    node.enabled = true;
                    node.Selectable.interactable = true;
                }
            } else {
                ESAsync.Save("AbilityTreeHUD.BloodPathUnlocked", true);
                StartCoroutine(UnlockPathAnimation(bloodPathLock, bloodPathNodes));
            }
        } else {
            foreach (var node in bloodPathNodes) {
                node.enabled = false;
                node.Selectable.interactable = false;
            }
        }
        
        if (ESAsync.Load<bool>("GotHardAttack", false)) {
            if (ESAsync.Load("AbilityTreeHUD.DamagePathUnlocked", false)) {
                damagePathLock.SetBool(AnimatorLockBroken, true);
                foreach (var node in damagePathNodes) {
                    node.enabled = true;
                    node.Selectable.interactable = true;
                }
            } else {
                ESAsync.Save("AbilityTreeHUD.DamagePathUnlocked", true);
                StartCoroutine(UnlockPathAnimation(damagePathLock, damagePathNodes));
            }
        } else {
            foreach (var node in damagePathNodes) {
                node.enabled = false;
                node.Selectable.interactable = false;
            }
        }
    }

    /// <summary>
    /// Several of these can start in one CheckPathLocks call. StartCoroutine runs each one up to
    /// its first yield, so the first sets UnlockAnimation and the later ones see it already set.
    /// Only the first pans the tree out and back, while every instance waits 1 s and breaks its own
    /// lock. Timeline for the first: 1 s pan out, break, 2 s hold, 1 s pan back, then back to
    /// Navigation, about 4 s in all.
    /// </summary>
    private IEnumerator UnlockPathAnimation(Animator pathLock, AbilityTreeNode[] pathNodes)
    {
        var firstCoroutine = _currentMode != ViewMode.UnlockAnimation;
        // Captured before the pan so the first coroutine can return the tree to where the player
        // was looking.
        var treeInitialPos = tree.anchoredPosition;
        if (firstCoroutine) {
            _currentMode = ViewMode.UnlockAnimation;
            // Independent update lets the tween run when the time scale is zero, matching the
            // realtime waits.
            tree.DOAnchorPos(unlockAnimationPosition, 1).SetUpdate(isIndependentUpdate: true).SetEase(Ease.InOutCubic);
        }

        // The wait matches the 1 s tween, so the lock breaks once the tree has arrived.
        yield return new WaitForSecondsRealtime(1);
        pathLock.SetTrigger(AnimatorLockBreak);
        foreach (var node in pathNodes) {
            node.enabled = true;
            node.Selectable.interactable = true;
        }

        if (firstCoroutine) {
            yield return new WaitForSecondsRealtime(2);
            tree.DOAnchorPos(treeInitialPos, 1).SetUpdate(isIndependentUpdate: true).SetEase(Ease.InOutCubic);
            yield return new WaitForSecondsRealtime(1);
            // Until this line, Mode ignores switch and reset input and Move ignores the stick.
            // Move treats the following frame as continued navigation, so the selection is kept.
            _currentMode = ViewMode.Navigation;
        }
    }

    /// <summary>
    /// Action 90 or 16 leaves FreeLook and action 91 enters it from Navigation. Action 97 opens the
    /// Reset prompt from either mode, but only in the throne. The throne-dependent button and
    /// warning visibility is updated every frame, whatever the mode.
    /// </summary>
    private void Mode()
    {
        if ((_currentMode == ViewMode.FreeLook && (_player.GetButtonDown(90) || _player.GetButtonDown(16))) 
            || (_currentMode == ViewMode.Navigation && _player.GetButtonDown(91))) {
            if (_currentMode == ViewMode.FreeLook) {
                _currentMode = ViewMode.Navigation;
                // Makes the return pan use the faster focus speed and pauses zoom until the tree
                // arrives.
                _focusing = true;
                _justModeSwitched = true;
                foreach (var node in _treeNodes) node.Selectable.interactable = true;
                switchToNavigationModeFeedbacks?.PlayFeedbacks();
            } else {
                _currentMode = ViewMode.FreeLook;
                _justModeSwitched = true;
                // FreeLook drops the highlight and makes nodes non-interactable, so UI navigation
                // can't move the selection while panning freely.
                if (_nodeTarget) _nodeTarget.Selected = false;
                foreach (var node in _treeNodes) node.Selectable.interactable = false;
                switchToFreeLookModeFeedbacks?.PlayFeedbacks();
            }
        }
        else if ((_currentMode == ViewMode.Navigation || _currentMode == ViewMode.FreeLook) && _player.GetButtonDown(97))
        {
            // Solo se puede resetear las habilidades en el trono
            if (!PersistentSingleton<GameManager>.Instance.inThrone)
                return;
            
            // Remembered so cancel or confirm in HandleInput can restore the mode the prompt was
            // opened from.
            _modeFromReset = _currentMode;
            _currentMode = ViewMode.Reset;
            toolTipResetPerks.gameObject.SetActive(true);
            openPopUpResetSkillFeedbacks?.PlayFeedbacks();
            // Keeps the game from being unpaused while the prompt is open; it is released on
            // cancel, confirm or OnDisable.
            GameManager.Instance.CantUnPause = true;
        }

        if(PersistentSingleton<GameManager>.Instance.inThrone)
        {
            if(!resetPerks.activeSelf)
                resetPerks.SetActive(true);
            
            if (WarningOnlyThrone.activeSelf)
                WarningOnlyThrone.SetActive(false);
        }
        else
        {
            WarningOnlyThrone.SetActive(true);
            resetPerks.SetActive(false);
        }
    }

    /// <summary>
    /// Each mode eases the scale toward its target with MoveTowards at a fixed rate. For example,
    /// going from 1 to 0.5 at speed 2 takes 0.25 s. In Navigation the scale holds while _focusing,
    /// so the return pan finishes before zooming.
    /// </summary>
    private void Zoom()
    {
        if (_currentMode == ViewMode.FreeLook && !Mathf.Approximately(_currentZoom, freeLookZoom))
        {
            _currentZoom = Mathf.MoveTowards(_currentZoom, freeLookZoom, freeLookZoomSpeed * Time.unscaledDeltaTime);
            zoomObject.localScale = new Vector3(_currentZoom, _currentZoom, 1);
        } 
        else if (_currentMode == ViewMode.Navigation && !Mathf.Approximately(_currentZoom, navigationZoom))
        {
            if (!_focusing)
            {
                _currentZoom = Mathf.MoveTowards(_currentZoom, navigationZoom, navigationZoomSpeed * Time.unscaledDeltaTime);
                zoomObject.localScale = new Vector3(_currentZoom, _currentZoom, 1); 
            }
        }
        else if (_currentMode == ViewMode.UnlockAnimation && !Mathf.Approximately(_currentZoom, navigationZoomSpeed))
        {
            // During an unlock animation the zoom returns to the navigation level.
            _currentZoom = Mathf.MoveTowards(_currentZoom, navigationZoom, navigationZoomSpeed * Time.unscaledDeltaTime);
            zoomObject.localScale = new Vector3(_currentZoom, _currentZoom, 1);
        }
    }

    private void Move()
    {
        // Reads a 2D stick value from actions 14 and 15; z is zero.
        Vector3 moveValue = _player.GetAxis2D(14, 15);
        
        if (_currentMode == ViewMode.FreeLook)
        {
            if (_lastFrameMode == ViewMode.Navigation)
            {
                // On the first FreeLook frame, the navigation target is set to where the tree is
                // now, so nothing pulls the view back.
                _navigationTarget = tree.anchoredPosition;
            }
            
            if (moveValue == Vector3.zero) 
                return;
            
            // Moves in world space opposite the stick, so the view travels in the stick direction.
            tree.position -= moveValue * (freeLookMoveSpeed * Time.unscaledDeltaTime);
            
            // Clamps the anchored position to this panel's rect divided by the FreeLook zoom, half
            // width horizontally and 1.8 times height vertically. Example: xMin -960 at zoom 0.5
            // gives a limit of -960/0.5*0.5 = -960; yMin -540 gives -540/0.5*1.8 = -1944.
            RectTransform selfRect = (RectTransform)transform;
            Vector2 pos = tree.anchoredPosition;
            if (pos.x < (selfRect.rect.xMin / freeLookZoom) * .5f)
                pos.x = (selfRect.rect.xMin / freeLookZoom) * .5f;
            else if (pos.x > (selfRect.rect.xMax / freeLookZoom) * .5f)
                pos.x = (selfRect.rect.xMax / freeLookZoom) * .5f;
            
            if (pos.y < (selfRect.rect.yMin / freeLookZoom) * 1.8f)
                pos.y = (selfRect.rect.yMin / freeLookZoom) * 1.8f;
            else if (pos.y > (selfRect.rect.yMax / freeLookZoom) * 1.8f)
                pos.y = (selfRect.rect.yMax / freeLookZoom) * 1.8f;
            
            tree.anchoredPosition = pos;
        } 
        else if (_currentMode == ViewMode.Navigation)
        {
            // Continued navigation: a stick push above 0.5 starts the 0.35 s cooldown, then moves
            // the selection to the nearest node in that direction. If there is no current target
            // or no node is found, nothing changes.
            if (_lastFrameMode == ViewMode.Navigation || _lastFrameMode == ViewMode.UnlockAnimation)
            {
                if (_canSelectNode && moveValue.magnitude > .5f)
                {
                    StartCoroutine(FindNodeDelay());
                    var target = FindClosestNode(moveValue);
                    if (_nodeTarget && target && _nodeTarget != target)
                    {
                        if (_nodeTarget) _nodeTarget.Selected = false;
                        target.Selected = true;
                        _nodeTarget = target;
                        EventSystem.current.SetSelectedGameObject(target.gameObject);
                        
                        // Only the target changes here; the pan below moves the tree toward it
                        // over the following frames.
                        _navigationTarget = CalculateTargetPosition(target);
                    }
                }
            }
            else
            {
                // First frame back from FreeLook: selects the enabled, interactable node nearest
                // the crosshair, so the selection follows wherever free look left the view.
                if(_justOpened == false)
                {
                    var target = _treeNodes.Where(node => node.Selectable.interactable && node.enabled).OrderBy(node => Vector3.Distance(crosshair.position, node.transform.position)).First();
                    EventSystem.current.SetSelectedGameObject(target.gameObject);
                    if (_nodeTarget) _nodeTarget.Selected = false;
                    target.Selected = true;
                    _nodeTarget = target;
                
                    _navigationTarget = CalculateTargetPosition(target);
                }
            }
            
            // MoveTowards lands exactly on the target, so equality is reached. Only then is
            // _focusing cleared, which lets Zoom resume.
            if (tree.anchoredPosition != _navigationTarget)
            {
                var speed = _focusing ? navigationFocusMoveSpeed : navigationMoveSpeed;
                tree.anchoredPosition = Vector2.MoveTowards(tree.anchoredPosition, _navigationTarget, speed * Time.unscaledDeltaTime);
            }
            else
            {
                _focusing = false;
            }
        }
    }

    /// <summary>
    /// Eases the crosshair scale at navigationFocusMoveSpeed. In Navigation the size comes from the
    /// selected node's lowercased name: "big" is checked before "mid", and any other name gets the
    /// small size.
    /// </summary>
    public void Crosshair()
    {
        if (_currentMode == ViewMode.FreeLook && !Mathf.Approximately(_currentCrosshairSize, crosshairSize))
        {
            _currentCrosshairSize = Mathf.MoveTowards(_currentCrosshairSize, crosshairSize, navigationFocusMoveSpeed * Time.unscaledDeltaTime);
            crosshair.localScale = Vector3.one * _currentCrosshairSize;
        }
        else if (_currentMode == ViewMode.Navigation && _nodeTarget)
        {
            if (_nodeTarget.name.ToLower().Contains("big"))
            {
                if (!Mathf.Approximately(_currentCrosshairSize, bigCrosshairSize))
                {
                    _currentCrosshairSize = Mathf.MoveTowards(_currentCrosshairSize, bigCrosshairSize, navigationFocusMoveSpeed * Time.unscaledDeltaTime);
                    crosshair.localScale = Vector3.one * _currentCrosshairSize;
                }
            }
            else if (_nodeTarget.name.ToLower().Contains("mid"))
            {
                if (!Mathf.Approximately(_currentCrosshairSize, midCrosshairSize))
                {
                    _currentCrosshairSize = Mathf.MoveTowards(_currentCrosshairSize, midCrosshairSize, navigationFocusMoveSpeed * Time.unscaledDeltaTime);
                    crosshair.localScale = Vector3.one * _currentCrosshairSize;
                }
            }
            else
            {
                if (!Mathf.Approximately(_currentCrosshairSize, smallCrosshairSize))
                {
                    _currentCrosshairSize = Mathf.MoveTowards(_currentCrosshairSize, smallCrosshairSize, navigationFocusMoveSpeed * Time.unscaledDeltaTime);
                    crosshair.localScale = Vector3.one * _currentCrosshairSize;
                }
            }
        }
    }
    
    /// <summary>
    /// The tooltip is shown only in Navigation and is rebuilt every frame from the selected node.
    /// </summary>
    private void ToolTip()
    {
        if (_currentMode != ViewMode.Navigation)
        {
            if(toolTip.gameObject.activeInHierarchy)
                toolTip.gameObject.SetActive(false);
        } 
        else if (_currentMode == ViewMode.Navigation)
        {
            if (!toolTip.gameObject.activeInHierarchy)
                toolTip.gameObject.SetActive(true);

            if (_nodeTarget)
            {
                // The Start node shows its own description with no cost pips, title or equipped
                // change.
                if (_nodeTarget.PerkId != KingPerks.PerkId.Start)
                {
                    equipped.SetActive(_nodeTarget.Perk.Acquired ? true : false);
                    
                    // Acquired takes precedence over available, then unavailable.
                    var toolTipAvailability = _nodeTarget.Perk.Acquired ? Localization.GetLocalizedString("Perks.Acquired") : _nodeTarget.Available ? Localization.GetLocalizedString("Perks.Available") : Localization.GetLocalizedString("Perks.Unavailable");
                    toolTipTitle.text = Localization.GetLocalizedString("PerkTitle." + _nodeTarget.PerkId.ToString());
                    toolTip.text = toolTipTemplate
                        .Replace("#0#", Localization.GetLocalizedString($"Perks.{_nodeTarget.PerkId}"))
                        .Replace("#1#", _nodeTarget.Perk.Cost.ToString())
                        .Replace("#2#", toolTipAvailability)
                        .Replace("#3#", Localization.GetLocalizedString("Perks.Description"))
                        .Replace("#4#", Localization.GetLocalizedString("Perks.Cost"))
                        .Replace("#5#", Localization.GetLocalizedString("Perks.Availability"));

                    // A cost of 2 shows two pips, 3 shows three, 0 shows none, and any other
                    // value, including 1, shows one.
                    if(_nodeTarget.Perk.Cost == 2)
                    {
                        cost1.SetActive(true);
                        cost2.SetActive(true);
                        cost3.SetActive(false);
                    }else if(_nodeTarget.Perk.Cost == 3)
                    {
                        cost1.SetActive(true);
                        cost2.SetActive(true);
                        cost3.SetActive(true);
                    }else if(_nodeTarget.Perk.Cost == 0) {
                        cost1.SetActive(false);
                        cost2.SetActive(false);
                        cost3.SetActive(false);
                    }
                    else
                    {
                        cost1.SetActive(true);
                        cost2.SetActive(false);
                        cost3.SetActive(false);
                    }
                }
                else {
                    toolTip.text = _nodeTarget.Perk.Description;
                    cost1.SetActive(false);
                    cost2.SetActive(false);
                    cost3.SetActive(false);
                }
            }
            else
            {
                toolTip.text = string.Empty;
                cost1.SetActive(false);
                cost2.SetActive(false);
                cost3.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Until the save key exists, any button press closes the first-time popup and saves the key.
    /// After that, only action 100 toggles it.
    /// </summary>
    private void HandleInput()
    {
        if (!ESAsync.KeyExists("popupFirstTimeSkillsClosed") && popUpFirstTimeSkills.activeSelf)
        {
            if (_player.GetAnyButtonDown() || _player.GetAnyNegativeButtonDown())
            {
                popUpFirstTimeSkills.SetActive(false);
                ESAsync.Save("popupFirstTimeSkillsClosed", true);
            }
        }
        
        if (_player.GetButtonDown(100))
        {
            legendFeedbacks?.PlayFeedbacks();
            popUpFirstTimeSkills.SetActive(!popUpFirstTimeSkills.activeSelf);
        }

        // Action 16 interacts with the selected node, except on the frame it was used to leave
        // FreeLook.
        if (_currentMode == ViewMode.Navigation && !_justModeSwitched && _nodeTarget && _player.GetButtonDown(16))
        {
            _nodeTarget.Interact();
        }
        else if (_currentMode == ViewMode.Reset && _player.GetButtonDown(17))
        {
            toolTipResetPerks.gameObject.SetActive(false);
            _currentMode = _modeFromReset;
            cancelResetModeFeedbacks?.PlayFeedbacks();
            GameManager.Instance.CantUnPause = false;
        }
        else if(_currentMode == ViewMode.Reset && _player.GetButtonDown(16))
        {
            KingPerks.ResetPerks();
            ESAsync.DeleteKey("Perks.LastPerkAcquired");
            toolTipResetPerks.gameObject.SetActive(false);
            _currentMode = _modeFromReset;
            switchToResetModeFeedbacks?.PlayFeedbacks();
            GameManager.Instance.CantUnPause = false;
            
            if (_modeFromReset == ViewMode.Navigation)
            {
                var perk = _treeNodes.First(node => node.PerkId == KingPerks.PerkId.Start);
                if (perk == null)
                    perk = _treeNodes
                        .Where(node => node.Perk.Acquired)
                        .OrderBy(node => Vector3.Distance(crosshair.position, node.transform.position))
                        .First();
            
                EventSystem.current.SetSelectedGameObject(perk.gameObject);
                if (_nodeTarget != null) _nodeTarget.Selected = false;
                perk.Selected = true;
                _nodeTarget = perk;

                _navigationTarget = CalculateTargetPosition(perk);
                tree.anchoredPosition = _navigationTarget;
            }
            
        }
    }

    /// <summary>
    /// Refreshes every frame. Points used is the sum of the costs of acquired perks; for example,
    /// acquired costs 1, 2 and 3 show 6. Below level 20, dark matter shows current/required and a
    /// percent, so 150/600 gives "25.00%" with invariant formatting. From level 20 a localized max
    /// string is shown instead.
    /// </summary>
    private void Texts()
    {
        abilityPointsUsed.text = _AbilityPointUsedTextTemplate.Replace("#0#", KingPerks.Perks.Values.Where(perk => perk.Acquired).Sum(perk => perk.Cost).ToString());
        abilityPointsLeft.text = _AbilityPointLeftTextTemplate.Replace("#0#", PersistentSingleton<GameManager>.Instance.currentAbilityPoints.ToString());
        
        if (PersistentSingleton<GameManager>.Instance.currentPlayerLevel < 20)
        {
            darkMatterAmount.text = $"{PersistentSingleton<GameManager>.Instance.currentDarkMatter}/{PersistentSingleton<GameManager>.Instance.requiredDarkMatter}";
            darkMatterPercent.text = ((float)PersistentSingleton<GameManager>.Instance.currentDarkMatter / (float)PersistentSingleton<GameManager>.Instance.requiredDarkMatter * 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "%";
        }
        else
        {
            string maxDarkMatter = Localization.GetLocalizedString("DarkMatter.MaxDarkMatter");
            darkMatterAmount.text = maxDarkMatter + "/" + maxDarkMatter;
            darkMatterPercent.text = maxDarkMatter + "%";
        }
        
        meleeDamageText.text = CheckMeleeDamage().ToString()+"%";
        rangedDamageText.text = CheckRangedDamage().ToString() + "%";
        critRateText.text = KingVariables._critRate.ToString() +"%";
        critDamageText.text = KingVariables._critDamage.ToString()+"%" ;
        // A positive reduction is shown negated, so 12 becomes "-12%"; zero or negative shows
        // "0%".
        bloodCostText.text = (KingVariables._bloodCostTotalReduction > 0 ? -KingVariables._bloodCostTotalReduction : 0 ).ToString()+"%";
    }
    
    /// <summary>
    /// Adds a fixed bonus for each acquired melee perk. For example, MeleeDamage1 and MeleeDamage3
    /// together give 20 + 20 = 40, shown as "40%".
    /// </summary>
    private int CheckMeleeDamage()
    {
        int meleeDamageIncreased = 0;
        
        if(KingPerks.Perks[KingPerks.PerkId.MeleeDamage1].Acquired) { meleeDamageIncreased += 20; }
        if(KingPerks.Perks[KingPerks.PerkId.MeleeDamage2].Acquired) { meleeDamageIncreased += 10; }
        if(KingPerks.Perks[KingPerks.PerkId.MeleeDamage3].Acquired) { meleeDamageIncreased += 20; }
        if(KingPerks.Perks[KingPerks.PerkId.MeleeDamage4].Acquired) { meleeDamageIncreased += 10; }
        if(KingPerks.Perks[KingPerks.PerkId.MeleeDamage5].Acquired) { meleeDamageIncreased += 10; }
        if(KingPerks.Perks[KingPerks.PerkId.MeeleDamageGem1].Acquired) { meleeDamageIncreased += 25;}
        if (KingPerks.Perks[KingPerks.PerkId.BruteForce].Acquired) { meleeDamageIncreased += 25; }
        if (KingPerks.Perks[KingPerks.PerkId.TheImperator].Acquired) { meleeDamageIncreased += 100; }
        if (KingPerks.Perks[KingPerks.PerkId.BigDamageSmallResistance].Acquired) { meleeDamageIncreased += 100; }
        
        return meleeDamageIncreased;
    }
    
    /// <summary>
    /// Additive like the melee total, but MultiShot subtracts 75. RangedDamage1, CelestialArrow and
    /// MultiShot give 10 + 50 - 75 = -15, shown as "-15%".
    /// </summary>
    private int CheckRangedDamage()
    {
        int rangedDamageIncreased = 0;
        if (KingPerks.Perks[KingPerks.PerkId.RangedDamage1].Acquired) { rangedDamageIncreased += 10; }
        if (KingPerks.Perks[KingPerks.PerkId.RangedDamage2].Acquired) { rangedDamageIncreased += 10; }
        if (KingPerks.Perks[KingPerks.PerkId.RangedDamage3].Acquired) { rangedDamageIncreased += 10; }
        if (KingPerks.Perks[KingPerks.PerkId.RangedDamage4].Acquired) { rangedDamageIncreased += 10; }
        if (KingPerks.Perks[KingPerks.PerkId.RangedDamage5].Acquired) { rangedDamageIncreased += 10; }
        if (KingPerks.Perks[KingPerks.PerkId.CelestialArrow].Acquired) { rangedDamageIncreased += 50; }
        if (KingPerks.Perks[KingPerks.PerkId.RangedDamageGem1].Acquired) { rangedDamageIncreased += 10; }
        if (KingPerks.Perks[KingPerks.PerkId.MultiShot].Acquired) { rangedDamageIncreased += -75; }
        
        return rangedDamageIncreased;
    }
    
    /// <summary>
    /// Sum of blood cost reductions from acquired perks: the four tiers and the gem give 4 each (20
    /// in total), and BigBloodCost adds 50.
    /// </summary>
    private int CheckBloodCost()
    {
        int bloodCostReduce = 0;
        if(KingPerks.Perks[KingPerks.PerkId.BloodCost1].Acquired) { bloodCostReduce += 4; }
        if(KingPerks.Perks[KingPerks.PerkId.BloodCost2].Acquired) { bloodCostReduce += 4; }
        if(KingPerks.Perks[KingPerks.PerkId.BloodCost3].Acquired) { bloodCostReduce += 4; }
        if(KingPerks.Perks[KingPerks.PerkId.BloodCost4].Acquired) { bloodCostReduce += 4; }
        if(KingPerks.Perks[KingPerks.PerkId.BloodCostGem1].Acquired) { bloodCostReduce += 4; }
        if(KingPerks.Perks[KingPerks.PerkId.BigBloodCost].Acquired) { bloodCostReduce += 50; }
        
        return bloodCostReduce;
    }

    /// <summary>
    /// Adds the node's anchored offset to its parent's anchored position and negates the result;
    /// assigning this to tree.anchoredPosition shifts the node toward the tree's anchor point.
    /// Example: node (200,-100) with parent at (0,50) gives (200,-50), so the target is (-200,50).
    /// </summary>
    private Vector2 CalculateTargetPosition(AbilityTreeNode treeNode)
    {
        RectTransform nodeRect = (RectTransform)treeNode.transform;
        RectTransform treeRect = (RectTransform)nodeRect.parent;

        Vector2 pos = nodeRect.anchoredPosition + treeRect.anchoredPosition;
        pos *= -1f;
        
        return pos;
    }

    /// <summary>
    /// Rotating the input by 22.5 degrees makes each 45-degree key the start of a sector centred on
    /// its direction. The loop keeps the last entry whose key is below the angle, so it depends on
    /// entries enumerating in the ascending order they were added. Example: straight up (90)
    /// becomes 112.5; keys 0, 45 and 90 pass and 135 stops the loop, giving the node for 90.
    /// </summary>
    private AbilityTreeNode GetAvailableNode(Vector2 direction)
    {
        FindAvailableNodes();
        
        direction = Quaternion.AngleAxis(22.5f, Vector3.forward) * direction;
        var angle = Vector2Extensions.Angle360(Vector2.right, direction);
        
        AbilityTreeNode node = null;
        foreach (var key_value in _availableNodes)
        {
            if (angle <= key_value.Key) 
                break;
            
            node = key_value.Value;
        }
        
        return node;
    }

    /// <summary>
    /// Searches the eight compass directions every 45 degrees. A value may be null, or the same
    /// node may appear under several angles.
    /// </summary>
    private void FindAvailableNodes()
    {
        _availableNodes.Clear();
        
        for (int i = 0; i < 8; i++)
        {
            var angle = 45 * i;
            var direction = Quaternion.AngleAxis(angle, Vector3.forward) * Vector2.right;
            var node = FindClosestNode(direction);
            _availableNodes.Add(angle, node);
        }
    }

    /// <summary>
    /// Two passes from the crosshair in world space. The first keeps the nearest node within 22.5
    /// degrees of the direction; only if none is found does a second pass widen the cone to 70
    /// degrees. The current target, disabled nodes and non-interactable nodes are skipped, but only
    /// while a target exists. Example: pushing right with node A at 30 degrees, 100 away, and node
    /// B at 10 degrees, 300 away, the first pass picks B; without B, the second pass picks A.
    /// </summary>
    private AbilityTreeNode FindClosestNode(Vector2 direction)
    {
        var distance = float.MaxValue;
        AbilityTreeNode node = null;
        var _length = _treeNodes.Length;
        for (var i = 0; i <_length; i++)
        {
            var n = _treeNodes[i];
            if (_nodeTarget != null && (n == _nodeTarget || n.enabled == false || !n.Selectable.interactable)) continue;

            Vector2 nodePosition = n.transform.position - crosshair.position;
            if (nodePosition.magnitude > distance) continue;
            if (Vector2.Angle(nodePosition, direction) > 22.5f) continue;
            
            distance = nodePosition.magnitude;
            node = n;
        }

        if (node == null)
        {
            distance = float.MaxValue;
            for (var i = 0; i <_length; i++)
            {
                var n = _treeNodes[i];
                if (_nodeTarget != null && (n == _nodeTarget || n.enabled == false || !n.Selectable.interactable)) continue;

                Vector2 nodePosition = n.transform.position - crosshair.position;
                if (nodePosition.magnitude > distance) continue;
                if (Vector2.Angle(nodePosition, direction) > 70) continue; //Aqui va para grandes distancias, angulos más desviados
                
                distance = nodePosition.magnitude;
                node = n;
            }
        }
        
        return node;
    }

    /// <summary>
    /// Started before each search in Move, so a held stick moves the selection at most once every
    /// 0.35 s of real time.
    /// </summary>
    private IEnumerator FindNodeDelay()
    {
        _canSelectNode = false;
        yield return new WaitForSecondsRealtime(.35f);
        _canSelectNode = true;
    }
}
