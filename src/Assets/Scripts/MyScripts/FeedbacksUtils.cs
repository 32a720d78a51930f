/*
 * Gathers public actions that drive the player character through the static KingVariables
 * references, the GameManager and LevelManager singletons and the ESAsync save keys. They cover
 * freezing and releasing the character, scene changes and fades, granting skills, arrows, potions,
 * slots and markers, and quest, score and achievement checks. Most methods are single
 * self-contained steps. The freeze pair is the main shared state: FreezeKing stores its loop in
 * _freezeCoroutine, and UnFreezeKing stops that loop and starts a one-second invulnerability timer
 * on the GameManager, which the next FreezeKing cancels. Many grants write a save key and set the
 * matching runtime field in the same call, so the current session and later loads agree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using FluffyUnderware.DevTools.Extensions;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Scripts.Controller.AchievementControllers;
using Scripts.Controller.MobsCollectionControllers;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FeedbacksUtils : MonoBehaviour
{
    /// <summary>
    /// Handle to the running freeze loop. It is kept so that a new FreezeKing or an UnFreezeKing
    /// can stop the old loop instead of letting two loops stack.
    /// </summary>
    private Coroutine _freezeCoroutine;
    /// <summary>
    /// Channel sent with every fade event from FadeIn and FadeOut; it stays at 0 because nothing
    /// here changes it.
    /// </summary>
    private int FaderID = 0;
    public Material material1;
    public Material material2;
    public Material material3;
    /// <summary>
    /// Scene that ChangeScene sends to LevelManager.
    /// </summary>
    public string sceneName;
    /// <summary>
    /// Its "Init" block runs once both card halves are found in the save store.
    /// </summary>
    public Flowchart _uspCombineKeysFlowchart;
    public Flowchart _journeyToRSDoneFlowchart;
    public Flowchart _recoverDarkPortalFlowchart;
    public GameObject cradleBossV2Prefab;
    /// <summary>
    /// Played from Start when the character is within 15 units of this object.
    /// </summary>
    public MMFeedbacks checkDoorEntryPointFeedbacks;
    public BoxCollider2D oracleCollider;
    public GameObject gemRubiSediento;
    /// <summary>
    /// Played by CheckFromActivity.
    /// </summary>
    public MMFeedbacks fromStart;
    public MMFeedbacks fromActivity;

    /// <summary>
    /// The null check skips the distance test entirely when no feedback is assigned. When one is
    /// assigned, KingVariables._theKing must already exist by Start.
    /// </summary>
    private void Start()
    {
        if (checkDoorEntryPointFeedbacks != null)
        {
            CheckDoorEntryPoint();
        }
    }

    /// <summary>
    /// Cancels any earlier freeze loop and any pending invulnerability release before starting, so
    /// the one-second timer from an earlier UnFreezeKing cannot turn invulnerability off partway
    /// through this freeze. That timer runs on the GameManager, so it has to be stopped there. The
    /// default hold is 30 frames.
    /// </summary>
    public void FreezeKing()
    {
        if (_freezeCoroutine != null)
        {
            StopCoroutine(_freezeCoroutine);
        }

        if (_unFreezeInvulnerableCoroutine != null)
        {
            GameManager.Instance.StopCoroutine(_unFreezeInvulnerableCoroutine);
        }

        _freezeCoroutine = StartCoroutine(FreezeKingCoroutine());
    }

    /// <summary>
    /// Same as FreezeKing, but holds for the given number of frames. With 0 or fewer frames the
    /// loop body never runs, leaving only the arrow cleanup and the pause lock.
    /// </summary>
    public void FreezeKing(int frames)
    {
        if (_freezeCoroutine != null)
        {
            StopCoroutine(_freezeCoroutine);
        }

        if (_unFreezeInvulnerableCoroutine != null)
        {
            GameManager.Instance.StopCoroutine(_unFreezeInvulnerableCoroutine);
        }

        _freezeCoroutine = StartCoroutine(FreezeKingCoroutine(frames));
    }


    /// <summary>
    /// Re-applies the lock on every frame because other character code can change condition, force
    /// and movement state between frames. When the loop ends it restores nothing: CantPause, the
    /// controlled condition, the disabled movement and invulnerability all remain until
    /// UnFreezeKing runs.
    /// </summary>
    private static IEnumerator FreezeKingCoroutine(int frames = 30)
    {
        // Every crystal arrow present in the scene is destroyed before the hold begins.
        foreach (NewCrystalArrowController arrow in FindObjectsOfType<NewCrystalArrowController>())
        {
            arrow.DestroyObject();
        }

        GameManager.Instance.CantPause = true;
        // The count is in frames, not seconds: 30 frames last about half a second at 60 fps and a
        // quarter second at 120 fps.
        for (var i = 0; i < frames; i++)
        {
            // An active dash is cut short so that it cannot keep moving the character during the
            // hold.
            if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            {
                KingVariables._characterDash.StopDash();
            }

            //fixes sprite key z z roll z issue
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            // Only the first frame zeroes both axes. Later frames zero just the horizontal force,
            // so vertical motion such as a fall is left to the controller.
            if (i == 0)
            {
                KingVariables._Character._controller.SetForce(Vector2.zero);
            }

            KingVariables._Character._controller.SetHorizontalForce(0f);
            KingVariables._characterHorizontalMovement.FullyDisableHorizontalMovementController();
            // Invulnerability is not cleared by this loop. UnFreezeInvulnerable clears it one
            // second after UnFreezeKing.
            KingVariables._health.Invulnerable = true;
            yield return null;
        }
    }

    /// <summary>
    /// Releases pause, condition and horizontal movement at once but keeps invulnerability for one
    /// more second. The timer is started on the GameManager, so it keeps running even if this
    /// object is disabled or destroyed. Its handle is saved so the next FreezeKing can cancel it.
    /// </summary>
    public void UnFreezeKing()
    {
        if (_freezeCoroutine != null)
        {
            StopCoroutine(_freezeCoroutine);
        }

        GameManager.Instance.CantPause = false;
        KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        KingVariables._characterHorizontalMovement.EnableHorizontalMovementController();
        _unFreezeInvulnerableCoroutine = GameManager.Instance.StartCoroutine(UnFreezeInvulnerable());
    }

    private Coroutine _unFreezeInvulnerableCoroutine;

    /// <summary>
    /// Ends the grace period that UnFreezeKing starts. FreezeKing stops it early if a new freeze
    /// begins within the second.
    /// </summary>
    private IEnumerator UnFreezeInvulnerable()
    {
        yield return new WaitForSeconds(1);
        KingVariables._health.Invulnerable = false;
    }

    /// <summary>
    /// The object must carry a BoxCollider2D, because GetComponent is dereferenced without a check.
    /// EnableCollider has the same requirement.
    /// </summary>
    public void DisableCollider()
    {
        GetComponent<BoxCollider2D>().enabled = false;
    }

    public void EnableCollider()
    {
        GetComponent<BoxCollider2D>().enabled = true;
    }

    public void EnableGameObject()
    {
        this.gameObject.SetActive(true);
    }

    public void DisableGameObject()
    {
        this.gameObject.SetActive(false);
    }

    public void ChangeKingAnimatorWalkBackground(bool boolean)
    {
        KingVariables._kingAnimator.SetBool("WalkBackground", boolean);
    }

    /// <summary>
    /// Same as ChangeKingAnimatorWalkBackground(true), with no parameter.
    /// </summary>
    public void WalkBg()
    {
        KingVariables._kingAnimator.SetBool("WalkBackground", true);
    }

    /// <summary>
    /// Loads the menu in the background without activating it, then activates it no sooner than
    /// waitingTime seconds after this call. For example, with waitingTime 3 and a load that
    /// finishes after 1 second, a 2-second delayed call activates it. With a load that takes 4
    /// seconds, it activates as soon as the load completes.
    /// </summary>
    public void GoToMainMenu(float waitingTime)
    {
        var activeTime = waitingTime + Time.time;
        Addressables.LoadSceneAsync("MainMenuV2", LoadSceneMode.Single, false).Completed += async =>
        {
            switch (async.Status)
            {
                case UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded:
                    if (Time.time < activeTime)
                    {
                        DOVirtual.DelayedCall(activeTime - Time.time, () => { async.Result.ActivateAsync(); });
                    }
                    else
                    {
                        async.Result.ActivateAsync();
                    }

                    break;
                case UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.None:
                case UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Failed:
                    // If the addressable load fails or reports no status, the method falls back to
                    // the normal level route under the same scene name.
                    GoToNextLevelByName("MainMenuV2");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        };
    }

    /// <summary>
    /// When a character exists, its current health is saved under "currentHealth" before leaving.
    /// When LevelManager is absent, the method uses LoadingSceneManager instead. With no character
    /// present, nothing is saved and LevelManager is used directly.
    /// </summary>
    public void GoToNextLevelByName(string level)
    {
        if (KingVariables._theKing == null)
        {
            LevelManager.Instance.GotoLevel(level);
            return;
        }

        if (KingVariables._health != null)
        {
            ESAsync.Save("currentHealth", KingVariables._health.CurrentHealth);
        }

        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.GotoLevel(level);
        }
        else
        {
            LoadingSceneManager.LoadScene(level);
        }
    }

    /// <summary>
    /// Exponential easing is applied over fadeInTime seconds on channel FaderID; FadeOut mirrors
    /// this with ease-in.
    /// </summary>
    public void FadeIn(float fadeInTime)
    {
        MMFadeInEvent.Trigger(fadeInTime, MMTween.MMTweenCurve.EaseOutExponential, FaderID, true);
    }

    public void FadeOut(float fadeOutTime)
    {
        MMFadeOutEvent.Trigger(fadeOutTime, MMTween.MMTweenCurve.EaseInExponential, FaderID, true);
    }

    /// <summary>
    /// Switches off this object's own parts instead of destroying it, so this component stays alive
    /// for later calls. Every Behaviour, which includes 2D colliders, and every Renderer is
    /// disabled, and a Rigidbody2D is frozen in place. A noDestroy tag on this object skips that
    /// step but not the removal of its descendants.
    /// </summary>
    public void DeactivateItems()
    {
        //Per component
        if (!CompareTag("noDestroy"))
        {
            foreach (var component in GetComponents<Component>())
            {
                //don't disable this FeedbacksUtils or toggles are lost
                if (component is FeedbacksUtils)
                {
                    continue;
                }

                //component has a enabled
                if (component is Behaviour behaviour)
                {
                    behaviour.enabled = false;
                    continue;
                }

                //component has a enabled
                if (component is Renderer renderer)
                {
                    renderer.enabled = false;
                    continue;
                }

                // Rigidbody2D is neither a Behaviour nor a Renderer, so it has no enabled flag.
                // Freezing all constraints and zeroing both velocities is what stops it.
                if (component is Rigidbody2D rigidbody2D)
                {
                    rigidbody2D.freezeRotation = true;
                    rigidbody2D.constraints = RigidbodyConstraints2D.FreezeAll;
                    rigidbody2D.velocity = Vector2.zero;
                    rigidbody2D.angularVelocity = 0;
                    continue;
                }
            }
        }

        DestroyChildren(transform);
    }

    /// <summary>
    /// Recurses depth-first and calls Destroy bottom-up. The root passed in from DeactivateItems is
    /// never destroyed. A noDestroy tag only skips that object's own Destroy call. Because
    /// destroying an ancestor removes its whole subtree, a tagged object survives only when every
    /// ancestor below the root is also tagged. Destroy takes effect after the current frame, so the
    /// loop still sees every child.
    /// </summary>
    public void DestroyChildren(Transform father)
    {
        foreach (Transform child in father)
        {
            DestroyChildren(child);
        }

        if (!father.CompareTag("noDestroy") && father != transform)
        {
            Destroy(father.gameObject);
        }
    }

    /// <summary>
    /// The object is destroyed after timeToDestroy seconds; 0 destroys it at the end of the frame.
    /// </summary>
    public void DestroyItem(float timeToDestroy)
    {
        Destroy(gameObject, timeToDestroy);
    }

    public void ChangeMaterial1()
    {
        gameObject.GetComponent<SpriteRenderer>().material = material1;
    }

    public void ChangeMaterial2()
    {
        gameObject.GetComponent<SpriteRenderer>().material = material2;
    }

    public void ChangeMaterial3()
    {
        gameObject.GetComponent<SpriteRenderer>().material = material3;
    }

    public void ChangeMaterialWithDelay(float delayMaterialChange)
    {
        StartCoroutine(ChangeMaterialWithDelayCoroutine(delayMaterialChange));
    }

    /// <summary>
    /// Applies material1 at once and material2 after the delay. Calling it again while a delay is
    /// pending starts a second timer rather than restarting the first.
    /// </summary>
    public IEnumerator ChangeMaterialWithDelayCoroutine(float delayMaterialChange)
    {
        gameObject.GetComponent<SpriteRenderer>().material = material1;
        yield return new WaitForSeconds(delayMaterialChange);
        gameObject.GetComponent<SpriteRenderer>().material = material2;
    }

    public void ChangeScene()
    {
        LevelManager.Instance.GotoLevel(sceneName);
    }

    public void ChangeSceneByName(string scene)
    {
        LevelManager.Instance.GotoLevel(scene);
    }

    public void ChangeOutroFadeDuration(float duration)
    {
        LevelManager.Instance.OutroFadeDuration = duration;
    }

    public void PreloadScene(string scene)
    {
    }

    /// <summary>
    /// The loop walks a copy of the static list, so it is unaffected if destroying an arrow changes
    /// the list. The Unity truth check skips entries whose objects are already destroyed.
    /// </summary>
    public void DestroyAllCrystalArrows()
    {
        if (NewCrystalArrowController.CrystalArrows.Count == 0)
        {
            return;
        }

        foreach (var arrow in NewCrystalArrowController.CrystalArrows.ToList())
        {
            if (arrow)
            {
                arrow.DestroyObject();
            }
        }
    }

    /// <summary>
    /// Started on the GameManager, so the timer outlives this object.
    /// </summary>
    public void ForbidPauseForSeconds(float seconds)
    {
        GameManager.Instance.StartCoroutine(GameManager.Instance.ForbidPauseForSecondsCoroutine(seconds));
    }

    public void RecoverSoul()
    {
        KingVariables._characterSoul.RecoverSoul();
    }

    public void RecoverSoulFromKeeper()
    {
        KingVariables._characterSoul.RecoverSoulFromKeeper();
    }

    /// <summary>
    /// Nothing stops the count from going below zero: 5 coins minus 10 leaves -5.
    /// </summary>
    public void MinusCoins(int value)
    {
        GameManager.Instance.currentCoins -= value;
    }

    /// <summary>
    /// Does nothing when no QuestInfoText exists in the scene. UpdatedQuestText, DoneQuestText and
    /// ItemObtainedText behave the same way.
    /// </summary>
    public void NewQuestText(string questId)
    {
        FindObjectOfType<QuestInfoText>()?.NewQuestText(questId);
    }

    public void UpdatedQuestText(string questId)
    {
        FindObjectOfType<QuestInfoText>()?.UpdatedQuestText(questId);
    }

    public void DoneQuestText(string questId)
    {
        FindObjectOfType<QuestInfoText>()?.DoneQuestText(questId);
    }

    public void ItemObtainedText(string itemReference)
    {
        FindObjectOfType<ItemObtainedInfoText>()?.ItemObtainedText(itemReference);
    }

    public void AddCoins(int ncoins)
    {
        GameManager.Instance.currentCoins += ncoins;
    }

    /// <summary>
    /// Persists both the current count and a lifetime total. The total is read with a default of 0,
    /// so the first pickup in a save stores 1.
    /// </summary>
    public void AddOneDarkOre()
    {
        GameManager.Instance.darkMaterials++;
        ESAsync.Save("darkMaterials", GameManager.Instance.darkMaterials);
        ESAsync.Save("TotalDarkMaterialsPicked", ESAsync.Load("TotalDarkMaterialsPicked", 0) + 1);
    }

    /// <summary>
    /// Removes exactly one ore per call, whatever number is passed, and saves the new count.
    /// </summary>
    public void MinusDarkOre(int number)
    {
        GameManager.Instance.darkMaterials--;
        ESAsync.Save("darkMaterials", GameManager.Instance.darkMaterials);
    }

    /// <summary>
    /// Requires an active object named "BossRoomAnim" with an Animator in the scene.
    /// </summary>
    public void ObtainCrystalArrow()
    {
        GameObject.Find("BossRoomAnim").GetComponent<Animator>().SetTrigger("bobPowerUp");
        StartCoroutine(ChangeFollowForSecondsCrystalArrow());
    }

    public void ObtainBloodArrow()
    {
        StartCoroutine(ChangeFollowForSecondsBloodAndDarkArrow(true));
    }

    public void ObtainDarkArrow()
    {
        StartCoroutine(ChangeFollowForSecondsBloodAndDarkArrow(false));
    }

    /// <summary>
    /// Points the minion at "BobReference" for 8 seconds, switching arrows at the 4-second mark. It
    /// then puts back the target saved at the start. SetFollowTarget is restarted after each target
    /// change so the minion picks up the new target.
    /// </summary>
    private IEnumerator ChangeFollowForSecondsCrystalArrow()
    {
        GameObject kingTarget = KingVariables._bowController.minionTarget;
        KingVariables._bowController.minionTarget = GameObject.Find("BobReference");
        KingVariables._minion.cancelOffset = true;
        StartCoroutine(KingVariables._minion.SetFollowTarget());

        yield return new WaitForSeconds(4);
        KingVariables._bowController.SwitchArrow();
        yield return new WaitForSeconds(4);

        KingVariables._minion.cancelOffset = false;

        KingVariables._bowController.minionTarget = kingTarget;
        StartCoroutine(KingVariables._minion.SetFollowTarget());
    }

    /// <summary>
    /// Both branches point the minion at "BobTarget" and restore the saved target at the end. The
    /// follow speeds set to 100 are not restored. Blood takes 8 seconds, then flags the pickup,
    /// sets animator "arrow" to 2 and sets health to 30, and grants the arrow 5 seconds later,
    /// about 13 seconds in all. Dark switches away from index 1 if it is selected, grants at 8
    /// seconds and holds 8 more.
    /// </summary>
    private IEnumerator ChangeFollowForSecondsBloodAndDarkArrow(bool blood)
    {
        GameObject kingTarget = KingVariables._bowController.minionTarget;
        KingVariables._bowController.minionTarget = GameObject.Find("BobTarget");
        KingVariables._minion.cancelOffset = true;
        StartCoroutine(KingVariables._minion.SetFollowTarget());
        yield return null;
        yield return null;
        yield return null;

        KingVariables._minion.FollowPositionSpeed = 100;
        KingVariables._minion.FollowRotationSpeed = 100;

        if (blood)
        {
            yield return new WaitForSeconds(8);
            KingVariables._bowController._gettingBloodArrow = true;
            KingVariables._minion.animator.SetInteger("arrow", 2);
            // Health is set to exactly 30, not reduced by 30.
            KingVariables._health.CurrentHealth = 30;
            yield return new WaitForSeconds(5);
            GetBloodArrow();
            KingVariables._bowController._gettingBloodArrow = false;
        }
        else
        {
            yield return new WaitForSeconds(8);
            if (KingVariables._bowController.SelectedArrowIndex == 1)
            {
                KingVariables._bowController.SwitchArrow();
            }

            GetDarkArrow();
            yield return new WaitForSeconds(8);
        }

        KingVariables._minion.cancelOffset = false;
        KingVariables._bowController.minionTarget = kingTarget;
        StartCoroutine(KingVariables._minion.SetFollowTarget());
    }


    public void FirstImpactKing()
    {
        KingVariables._firstFallObj.SetActive(true);
    }

    public void EnableReloadScene()
    {
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
    }

    public void DisableReloadScene()
    {
        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
    }

    /// <summary>
    /// Turns off every controller map of player 0, plus the keyboard.
    /// EnableAllRewiredMapsPlayerZero turns every map back on, including any that were already off
    /// before this call.
    /// </summary>
    public void DisableAllRewiredMapsPlayerZero()
    {
        foreach (var map in Rewired.ReInput.players.GetPlayer(0).controllers.maps.GetAllMaps())
        {
            map.enabled = false;
        }

        Rewired.ReInput.players.GetPlayer(0).controllers.Keyboard.enabled = false;
    }

    public void EnableAllRewiredMapsPlayerZero()
    {
        foreach (var map in Rewired.ReInput.players.GetPlayer(0).controllers.maps.GetAllMaps())
        {
            map.enabled = true;
        }

        Rewired.ReInput.players.GetPlayer(0).controllers.Keyboard.enabled = true;
    }

    public void USPCombineKeys()
    {
        StartCoroutine(USPCombineKeysCoroutine());
    }

    /// <summary>
    /// The quarter-second wait comes before the check. Only the existence of both half keys is
    /// tested, not their values. Every call made while both halves exist saves the combined card
    /// again, shows the text again and reruns the flowchart.
    /// </summary>
    private IEnumerator USPCombineKeysCoroutine()
    {
        yield return new WaitForSeconds(0.25f);
        if (ESAsync.KeyExists("USFCardLevel4LeftHalf") && ESAsync.KeyExists("USFCardLevel4RightHalf"))
        {
            ESAsync.Save("USFCardLevel4", true);
            ItemObtainedText("USFCardLevel4");
            _uspCombineKeysFlowchart.ExecuteBlock("Init");
        }
    }

    /// <summary>
    /// Does nothing when no object named "PositionChangeKing" is found.
    /// </summary>
    public void MoveKingToPositionChangeKing()
    {
        var positionChangeObject = GameObject.Find("PositionChangeKing");
        if (positionChangeObject)
        {
            KingVariables._theKing.transform.position = positionChangeObject.transform.position;
        }
    }

    public void InstantiateCradleBossV2()
    {
        // Spawned at this object's position with no rotation.
        Instantiate(cradleBossV2Prefab, transform.position, Quaternion.identity);
        ESAsync.KeyExists("CradleBossDiedLeft");
    }

    /// <summary>
    /// Requires an object named "BossDoor" with a MovingPlatform.
    /// </summary>
    public void OpenDoorAfterCradleBossV2()
    {
        GameObject.Find("BossDoor").GetComponent<MovingPlatform>().GoToPathIndexZero();
    }

    /// <summary>
    /// Sets both the "Have" and "Got" keys. JourneyToRSDone later clears only HaveDarkPortal, so
    /// "Got" keeps a record that the portal was obtained.
    /// </summary>
    public void GetDarkPortal()
    {
        KingVariables._skillController.DarkPortalAddLoad();
        ESAsync.Save("HaveDarkPortal", true);
        ESAsync.Save("GotDarkPortal", true);
    }

    public void GetDarkShield()
    {
        ESAsync.Save("HaveDarkShield", true);
        ESAsync.Save("GotDarkShield", true);
        GameManager.Instance.GetComponent<ResetKingSkills>().DarkShield();
    }

    /// <summary>
    /// Raises the saved maximum by one, up to 3, and refills the current loads to that new maximum.
    /// For example, a maximum of 2 becomes 3 with current loads set to 3, and at 3 the call returns
    /// without changes. A PotionHUDScript must be present in the scene, because its result is used
    /// without a null check.
    /// </summary>
    public void GetPotion()
    {
        if (ESAsync.Load("PotionMaxLoads", 0) >= 3)
        {
            return;
        }

        ESAsync.Save("PotionMaxLoads", ESAsync.Load("PotionMaxLoads", 0) + 1);
        ESAsync.Save("PotionCurrentLoads", ESAsync.Load("PotionMaxLoads", 0));
        GameManager.Instance.GetComponent<ResetKingSkills>().Potion();
        FindObjectOfType<PotionHUDScript>().Init();
    }

    /// <summary>
    /// Compares only the runtime counts, not the saved keys, and adds at most one load per call.
    /// </summary>
    public void AddPotion()
    {
        if (KingVariables._skillController.potionCurrentLoads >= KingVariables._skillController.potionMaxLoads)
        {
            return;
        }

        KingVariables._skillController.potionCurrentLoads += 1;
        ESAsync.Save("PotionCurrentLoads", KingVariables._skillController.potionCurrentLoads);
    }

    /// <summary>
    /// Tweens the first camera target's vertical offset linearly from 0 to 14 over one second, with
    /// the look-around ability off. The tween always starts at 0 whatever the current offset is;
    /// ChaosChaseMoveCameraReturn mirrors it from 14 back to 0.
    /// </summary>
    public void ChaosChaseMoveCameraUp()
    {
        KingVariables._characterMoveCameraAround.AbilityPermitted = false;
        DOVirtual.Float(0, 14, 1, (float offSet) => { ProCamera2D.Instance.CameraTargets[0].TargetOffset.y = offSet; })
            .SetEase(Ease.Linear);
    }

    public void ChaosChaseMoveCameraReturn()
    {
        KingVariables._characterMoveCameraAround.AbilityPermitted = true;
        DOVirtual.Float(14, 0, 1, (float offSet) => { ProCamera2D.Instance.CameraTargets[0].TargetOffset.y = offSet; })
            .SetEase(Ease.Linear);
    }

    /// <summary>
    /// Each Get*Attack grant saves its key and sets the runtime flag together, so the skill works
    /// now and after a reload.
    /// </summary>
    public void GetHardAttack()
    {
        ESAsync.Save("GotHardAttack", true);
        KingVariables._skillController.hardAttack = true;
    }

    public void GetSpearAttack()
    {
        ESAsync.Save("HaveSpearAttack", true);
        KingVariables._skillController.spearAttackAllowed = true;
    }

    public void GetKatanaSlashAttack()
    {
        ESAsync.Save("HaveKatanaSlash", true);
        KingVariables._skillController.katanaSlashAllowed = true;
    }

    public void GetKatanaFeintAttack()
    {
        ESAsync.Save("HaveKatanaFeint", true);
        KingVariables._skillController.katanaFeintAllowed = true;
    }

    public void GetShurikenAttack()
    {
        ESAsync.Save("HaveScytheProjectile", true);
        KingVariables._skillController.throwScytheAllowed = true;
    }

    public void GetDarkArrow()
    {
        ESAsync.Save("HaveDarkArrow", true);
        ESAsync.Save("GotDarkArrow", true);
        KingVariables._bowController.darkArrowPermitted = true;
    }

    public void GetBloodArrow()
    {
        ESAsync.Save("HaveBloodArrow", true);
        ESAsync.Save("GotBloodArrow", true);
        KingVariables._bowController.bloodArrowPermitted = true;
    }

    public void FullHealth()
    {
        KingVariables._theKing.GetComponent<HealthController>().FullHeal();
    }

    /// <summary>
    /// The check is strict: exactly 240 health returns false.
    /// </summary>
    public bool CheckEnoughBloodArrow()
    {
        return KingVariables._health.CurrentHealth > 240;
    }

    /// <summary>
    /// Adds the cost of every acquired perk to the unspent ability points, then compares against
    /// 22. For example, costs of 15 plus 8 points gives 23, which is true, while a total of exactly
    /// 22 is false.
    /// </summary>
    public bool CheckEnoughLevelArrow()
    {
        return KingPerks.Perks.Values.Where(perk => perk.Acquired).Sum(perk => perk.Cost) +
               GameManager.Instance.currentAbilityPoints > 22;
    }

    /// <summary>
    /// Writes false under the gem's "Perks." key.
    /// </summary>
    public void PickGem(string gemName)
    {
        ESAsync.Save("Perks." + gemName, false);
    }

    /// <summary>
    /// Acquires the lowest item slot from 2 through 6 that is not yet held, and does nothing when
    /// all five are held. Slot 1 is never considered here; AddItemSlot starts from slot 1.
    /// </summary>
    public void GetItemSlot()
    {
        if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot2].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot2);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot3].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot3);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot4].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot4);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot5].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot5);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot6].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot6);
        }
    }

    /// <summary>
    /// Increments the saved maximum and reads it back into the runtime field. On a new save, the
    /// default of 0 makes the first call store 1. The blue variant writes the Yellow keys.
    /// </summary>
    public void GetRedMarker()
    {
        ESAsync.Save("MaxRedMarkers", ESAsync.Load("MaxRedMarkers", 0) + 1);
        KingVariables.maxRedMarkers = ESAsync.Load("MaxRedMarkers", 0);
    }

    public void GetBlueMarker()
    {
        ESAsync.Save("MaxYellowMarkers", ESAsync.Load("MaxYellowMarkers", 0) + 1);
        KingVariables.maxYellowMarkers = ESAsync.Load("MaxYellowMarkers", 0);
    }

    public void GetGreenMarker()
    {
        ESAsync.Save("MaxGreenMarkers", ESAsync.Load("MaxGreenMarkers", 0) + 1);
        KingVariables.maxGreenMarkers = ESAsync.Load("MaxGreenMarkers", 0);
    }

    /// <summary>
    /// Unlike AddPotion, there is no maximum check; callers can use CheckIfMaxLoadsDarkPortal
    /// first.
    /// </summary>
    public void AddDarkPortal()
    {
        KingVariables._skillController.darkPortalCurrentLoads++;
        ESAsync.Save("DarkPortalCurrentLoads", KingVariables._skillController.darkPortalCurrentLoads);
    }

    public bool CheckIfMaxLoadsPotion()
    {
        return KingVariables._skillController.potionCurrentLoads >= KingVariables._skillController.potionMaxLoads;
    }

    public bool CheckIfMaxLoadsDarkPortal()
    {
        return KingVariables._skillController.darkPortalCurrentLoads >=
               KingVariables._skillController.darkPortalMaxLoads;
    }

    public void AddItemSlot()
    {
        if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot1].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot1);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot2].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot2);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot3].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot3);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot4].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot4);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot5].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot5);
        }
        else if (!KingPerks.Perks[KingPerks.PerkId.ItemSlot6].Acquired)
        {
            KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot6);
        }
    }

    public void ControlledMovementEveryFrame(float timeFreezed)
    {
        StartCoroutine(ControlledMovementEveryFrameCoroutine(timeFreezed));
    }

    /// <summary>
    /// The iteration limit is recomputed each frame from the current deltaTime, so the hold lasts
    /// roughly timeFreezed seconds; for example, 1 second at 60 fps is about 60 frames. Unlike the
    /// freeze loop, it leaves forces, invulnerability and pause alone and never sets the Normal
    /// condition again.
    /// </summary>
    private IEnumerator ControlledMovementEveryFrameCoroutine(float timeFreezed)
    {
        for (var i = 0; i < timeFreezed / Time.deltaTime; i++)
        {
            if (KingVariables._Character._animator.GetCurrentAnimatorStateInfo(0).IsName("Dashing"))
            {
                KingVariables._characterDash.StopDash();
            }

            //fixes sprite key z z roll z issue
            KingVariables._Character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
            yield return null;
        }
    }

    public void CheckTutorialDenied()
    {
        if (ESAsync.KeyExists("TutorialDenied"))
        {
            ESAsync.Save("TutorialTotallyDone", true);
        }
    }

    /// <summary>
    /// Both keys must exist. Each such call advances Quest29 by one more stage and shows the
    /// updated text.
    /// </summary>
    public void CheckSamuraiQuest()
    {
        if (ESAsync.KeyExists("SamuraiQuestKilled") && ESAsync.KeyExists("Handgrip"))
        {
            PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest29,
                PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest29) + 1);
            FindObjectOfType<QuestInfoText>()?.QuestText(QuestManager.QuestId.Quest29.ToString(),
                QuestManager.QuestNewUpdatedDone.Updated.ToString());
        }
    }

    public void TriggerKingOpenChestAnimation()
    {
        KingVariables._kingAnimator.SetTrigger("OpenChest");
    }

    /// <summary>
    /// The distance uses Vector3, so a difference in z also counts toward the 15-unit limit.
    /// </summary>
    public void CheckDoorEntryPoint()
    {
        if (Vector3.Distance(KingVariables._theKing.transform.position, gameObject.transform.position) < 15)
        {
            checkDoorEntryPointFeedbacks?.PlayFeedbacks();
        }
    }

    public void InvertScaleX(GameObject ga)
    {
        var scale = ga.transform.localScale;
        scale.x *= -1;
        ga.transform.localScale = scale;
    }


    /// <summary>
    /// Only the first flowchart whose name matches exactly runs "Init"; later ones with the same
    /// name are ignored.
    /// </summary>
    public void ExecuteFlowchartInit(string fName)
    {
        foreach (var flowchart in FindObjectsOfType<Flowchart>())
        {
            if (flowchart.name == fName)
            {
                flowchart.ExecuteBlock("Init");
                return;
            }
        }
    }

    public void EnableGameObjectFind(string fName)
    {
        // The true argument includes inactive objects, which is what lets this method turn on an
        // object that is currently off. Only the first name match is activated.
        foreach (var go in FindObjectsOfType<GameObject>(true))
        {
            if (go.name == fName)
            {
                go.SetActive(true);
                return;
            }
        }
    }

    public void PortalToLibrary()
    {
        KingVariables._skillController.PortalToLibrary();
    }

    public void PortalToTutorial()
    {
        KingVariables._skillController.PortalToTutorial();
    }

    public void PortalToLibraryAfterDash()
    {
        KingVariables._skillController.PortalToLibraryAfterDash();
    }

    /// <summary>
    /// Runs once per save: the JourneyToRSDone key blocks later calls. The portal is removed in
    /// both the save and the runtime flag before the flowchart starts.
    /// </summary>
    public void JourneyToRSDone()
    {
        if (!ESAsync.KeyExists("JourneyToRSDone"))
        {
            ESAsync.Save("JourneyToRSDone", true);
            ESAsync.Save("HaveDarkPortal", false);
            KingVariables._skillController.darkPortalAllowed = false;
            _journeyToRSDoneFlowchart.ExecuteBlock("Init");
        }
    }

    public void RecoverDarkPortal()
    {
        // Also runs once per save. The RecoveredDarkPortal marker is written after the flowchart
        // has been started.
        if (!ESAsync.KeyExists("RecoveredDarkPortal"))
        {
            ESAsync.Save("HaveDarkPortal", true);
            KingVariables._skillController.darkPortalAllowed = true;
            _recoverDarkPortalFlowchart.ExecuteBlock("Init");
            ESAsync.Save("RecoveredDarkPortal", true);
        }
    }

    public void CheckIfOracleDialogue()
    {
        // The collider is turned off only when Quest13 is above 5 and either AskedOracle exists or
        // Quest12 is below 1. For example, if the oracle has not been asked and Quest12 is at
        // stage 2, the collider stays enabled whatever the Quest13 stage is.
        if (ESAsync.KeyExists("AskedOracle") || ESAsync.Load("Quest.Quest12", 0) < 1)
        {
            if (ESAsync.Load("Quest.Quest13", 0) > 5)
            {
                oracleCollider.enabled = false;
            }
        }
    }

    public void ChangeKingZ(float z)
    {
        var position = KingVariables._theKing.transform.position;
        position.z = z;
        KingVariables._theKing.transform.position = position;
    }

    public float CheckMobsPercent()
    {
        return MobsCollectionController.CurrentCollectionPercentage;
    }

    public void CheckAllScoresPlayed()
    {
        // Sixteen score ids; a score counts as played when its key loads as true.
        var scores = new[]
        {
            "TheCryOfTheFallen", "HeroesRestTheme", "GreySoulTheme", "CradleOfLight", "TheInfiniteSea", "TheEndOfTheWorld",
            "MainTheme", "RealStairsTheme", "BrarolioPalaceLightTheme", "MausoleumTheme", "TheKingsTrials", "CryptTheme",
            "CronotrialsTheme", "MauGaribaldiTheme", "UltimaTheme", "LucisTheme"
        };
        int totalScoresPlayed = 0;
        int totalScores = 0;
        scores.ForEach(id =>
        {
            totalScoresPlayed += ESAsync.Load(id, false) ? 1 : 0;
            totalScores++;
        });

        // The AllScoresPlayed key means the gem is revealed only the first time 8 or more scores
        // have been played. Later calls skip this block.
        if (!ESAsync.KeyExists("AllScoresPlayed") & (totalScoresPlayed >= 8))
        {
            ESAsync.Save("AllScoresPlayed", true);
            gemRubiSediento.SetActive(true);
        }

        // With all 16 played, the achievement call repeats on every invocation.
        if (totalScoresPlayed == totalScores)
        {
            AchievementController.Achievements.achieve(AchievementConstants.Beast.AllScorePlayed);
        }
    }

    public int SoulVendorCost()
    {
        // Grows linearly with the level: level 3 costs 1500.
        return 500 * GameManager.Instance.currentPlayerLevel;
    }

    public void CheckFromActivity()
    {
        StartCoroutine(CheckFromActivityCoroutine());
    }

    /// <summary>
    /// Plays fromStart, if assigned, and then waits one frame.
    /// </summary>
    private IEnumerator CheckFromActivityCoroutine()
    {
        fromStart?.PlayFeedbacks();

        yield return null;
    }

    public void AwardWhenCollectionUnlocked()
    {
        MobsCollectionController.MobsCollection.AwardWhenCollectionUnlocked();
    }

    public void ChangeDifficulty(int difficultyIndex)
    {
        // Indices outside 0 to 2 map to Normal; for example, 5 gives Normal.
        Difficulty difficulty = difficultyIndex switch
        {
            0 => Difficulty.Easy,
            1 => Difficulty.Normal,
            2 => Difficulty.Hard,
            _ => Difficulty.Normal
        };

        // Choosing the current difficulty returns before anything is saved or reloaded.
        if (difficulty == GameManager.Instance._difficulty)
            return;

        GameManager.Instance._difficulty = difficulty;
        ESAsync.Save("difficulty", difficulty);

        // ForceSaving is turned on and the health is stored before SaveGame writes, and the reload
        // runs only after the save.
        ESAsync.ForceSaving = true;
        if (KingVariables._theKing != null)
        {
            ESAsync.Save("currentHealth", KingVariables._health.CurrentHealth);
        }

        ESAsync.SaveGame(false);

        GameManager.Instance.ReloadDifficultyMode();
    }


    public void Log(string log)
    {
        Debug.Log(log);
    }

    public void SetTargetToKing(GameObject target)
    {
        StartCoroutine(SetTargetToKingCoroutine(target));
    }

    /// <summary>
    /// Waits, possibly for many frames, until a character exists. Passing false to SetParent keeps
    /// the target's local position, so that value becomes its offset from the character.
    /// </summary>
    private IEnumerator SetTargetToKingCoroutine(GameObject target)
    {
        yield return new WaitUntil(() => KingVariables._theKing != null);
        target.gameObject.transform.SetParent(KingVariables._theKing.transform, false);
    }

    public void EruditePlus()
    {
        AchievementController.Achievements.achieve(AchievementConstants.Beast.FinishAllQuests);
    }

    public MyNPToolkitCustomWrapper PS5Manager;

    /// <summary>
    /// True once Quest3 has passed stage 2.
    /// </summary>
    public bool CheckDLCEnabled()
    {
        return PersistentSingleton<QuestManager>.Instance.GetQuestStage(QuestManager.QuestId.Quest3) > 2;
    }

    public void VirtuosoEndNormal()
    {
        AchievementController.Achievements.achieve(AchievementConstants.Virtuoso.VirtuosoEndNormal);
    }

    public void VirtuosoEndMythic()
    {
        AchievementController.Achievements.achieve(AchievementConstants.Virtuoso.VirtuosoEndMythic);
    }
}
