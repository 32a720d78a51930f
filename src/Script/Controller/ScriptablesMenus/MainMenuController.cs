/*
 * Runs the title screen, and the pause-menu options when inGameMenu is set, with one component.
 * Each menu panel is an Animator whose integer "status" opens or closes it, and Update reads
 * Rewired button presses every frame to move between panels. Start restores the five save
 * thumbnails, picks or reloads the language and opens the main menu after fixed delays. In the
 * file menu, confirmation dialogs lead to LoadFile. StartGameCoroutine then binds the slot and
 * either resumes the saved scene with its fog-of-war textures or writes starting values for a new
 * game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Pngcs.Unity;
using Rewired;
using Rewired.UI.ControlMapper;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using _0___Telvitor.Scripts.Controller.ExternalContent;

/// <summary>
/// Animator status convention used throughout: 0 closes a panel and 1 opens it. The options panel
/// is set to 3 while a submenu covers it and to 2 when that submenu closes again.
/// DisableOptionsMenu does nothing when the value is -1.
/// </summary>
public class MainMenuController : MonoBehaviour
{

    /// <summary>
    /// Hashed ID of the same "status" parameter that Update and DeleteFile read by name, so both
    /// forms address one parameter.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");

    /// <summary>
    /// Set to -1 on the options panel whenever DisableOptionsMenu closes it, alongside status 0.
    /// </summary>
    private static readonly int Focus = Animator.StringToHash("focus");

    /// <summary>
    /// Combined with the slot number to form the folder name. For example, slot 2 gives "Save2" and
    /// the file path "Save2/SaveFile.es3".
    /// </summary>
    public const string SaveFolderName = "Save";

    public const string SaveFileName = "SaveFile.es3";
    
    /// <summary>
    /// True for the pause-menu instance. Awake and Start then skip the title setup, DisableMainMenu
    /// does nothing, Update skips file-menu input, and options cancel restores the in-game buttons.
    /// </summary>
    public bool inGameMenu;

    public Animator _animator;

    public Animator startButton;

    public Animator optionsButton;

    public Animator quitButton;

    public AudioClip sfxStart;

    /// <summary>
    /// Set by StartGameCoroutine. While it is true, LoadFile ignores further calls and Update
    /// ignores file-menu input.
    /// </summary>
    private bool startingGame;

    private bool goingToFileMenu;

    public GameObject tooltipDelete;

    public GameObject tooltipStart;

    public GameObject tooltipDifficulty;

    public GameObject fileLegend;

    /// <summary>
    /// One entry per save file, in slot order. The entry for file n is always read at index n - 1,
    /// so file 3 is FileSelectables[2].
    /// </summary>
    public Selectable[] FileSelectables;

    [Header("MenuAnimators")]
    public Animator languageMenuCanvas;
    
    public Animator menuCanvas;

    public Animator fileMenuCanvas;

    public Animator optionsMenuCanvas;

    public Animator soundMenuCanvas;

    public Animator graphicMenuCanvas;

    public Animator gameSettingsMenuCanvas;

    public ControlMapper controlMapper;
    
    [Header("In Game")]
    public GameObject inGameContinue;

    public GameObject inGameOptions;

    public GameObject inGameHowToPlay;

    public GameObject inGameDifficulty;

    public GameObject inGameExit;

    public Animator animationMenuAnimator;

    [Header("Fog O fWar Textures")]
    [SerializeField] private Texture2D[] referenceFogTexture;
    /// <summary>
    /// In-memory fog textures for slot 1. Each texture's name also names its PNG and its "-bck"
    /// backup in persistentDataPath. Slots 2 to 5 follow the same pattern in the next four arrays.
    /// </summary>
    [SerializeField] private Texture2D[] save1FogTextures;
    [SerializeField] private Texture2D[] save2FogTextures;
    [SerializeField] private Texture2D[] save3FogTextures;
    [SerializeField] private Texture2D[] save4FogTextures;
    [SerializeField] private Texture2D[] save5FogTextures;
    
    public MMTouchButton[] buttonMMList;

    /// <summary>
    /// 1-based number of the file under the cursor, set by ChangeSelectedFile or GoToDeleteMenu.
    /// </summary>
    private int selectedFileNumber;

    /// <summary>
    /// Fetched in Start, or in GoToOptionsMenu for the pause menu. The submenu Go and Exit methods
    /// use it to move focus.
    /// </summary>
    private HighlightOptionsController highlightOptionsController;

    public GoToLevelEntryPoint _goToLevelEntryPoint;

    /// <summary>
    /// Keeps its default of 0, so Awake and GoToOptionsMenu both look up Rewired player 0.
    /// </summary>
    private readonly int playerID;

    // The Player id of the player this menu is for
    private Player player;

    /// <summary>
    /// Raised while the load-existing-file confirmation is shown. Submit then loads the file and
    /// cancel closes the dialog.
    /// </summary>
    private bool onStartTooltip;

    /// <summary>
    /// Raised while the new-game difficulty dialog is shown. Update ignores all file-menu input
    /// meanwhile, leaving StartNewGame and CancelNewGame to close it.
    /// </summary>
    private bool onDifficultyTooltip;

    /// <summary>
    /// Raised while the delete confirmation is shown. Submit then deletes the slot through
    /// DeleteFile.
    /// </summary>
    private bool onDeleteTooltip;

    /// <summary>
    /// Scene loaded for a new game unless GameManager requests the demo or skip-intro route.
    /// </summary>
    public string newGameSceneName;

    public bool isDemoForge;
    
    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks startGameFeedbacks;
    
    [SerializeField] private MMFeedbacks returnMenuFeedbacks;
    
    [SerializeField] private MMFeedbacks returnFormFileFeedbacks;
    
    [SerializeField] private MMFeedbacks returnFormOptionsFeedbacks;
    
    [SerializeField] private MMFeedbacks openDialogStartFeedbacks;
    
    [SerializeField] private MMFeedbacks okStartFeedbacks;
    
    [SerializeField] private MMFeedbacks cancelStartFeedbacks;
    
    [SerializeField] private MMFeedbacks openDialogRemoveFeedbacks;
    
    [SerializeField] private MMFeedbacks okRemoveFeedbacks;
    
    [SerializeField] private MMFeedbacks cancelRemoveFeedbacks;

    /// <summary>
    /// True for 1.5 seconds after EnableFileMenu. During that time Update ignores file-menu input
    /// while the panel animates in.
    /// </summary>
    private bool loadingFileMenu;
    
    /// <summary>
    /// Indexed by the global "LanguageIndex" value, so it needs an entry for every index
    /// FirstStartLanguage can save, 0 through 9.
    /// </summary>
    public LanguageData[] languageControlsList;
    
    //-----CALLABLE FUNCTIONS-----//

    private void Awake()
    {
        // Fetched before the inGameMenu check, so both kinds of instance have a player for Update.
        player = ReInput.players.GetPlayer(playerID);
        if (inGameMenu)
        {
            return;
        }
        
        // All input maps stay off on the title screen until Start turns them back on, 3.5 seconds
        // after ESAsync initialises. As a result, no button reaches the menus during the intro.
        player.controllers.maps.SetAllMapsEnabled(false);

        // The key is built from the enum name, giving "ValidatedContentBossRush". When no value is
        // saved, the default false keeps the backgrounds hidden.
        var validatedBossRush = ESAsync.LoadGlobal<bool>($"ValidatedContent{ExternalContentType.BossRush}", false);
        foreach (var background in bossRushBackGroundArray)
        {
            background.SetActive(validatedBossRush);
        }
    }

    /// <summary>
    /// Returns IEnumerator so Unity runs it as a coroutine, which lets the title sequence wait on
    /// ESAsync and on fixed delays.
    /// </summary>
    IEnumerator Start()
    {
        // Get components
        highlightOptionsController = GetComponent<HighlightOptionsController>();

        // If the ControlMapper has no input manager, the first InputManager found in the scene is
        // used. When the mapper object is inactive this step is skipped, and so are the language
        // assignments below.
        if (controlMapper.gameObject.activeSelf && controlMapper.rewiredInputManager == null)
        {
            controlMapper.rewiredInputManager = FindObjectOfType<InputManager>();
        }

        if (inGameMenu)
        {
            if (controlMapper.gameObject.activeSelf && controlMapper.rewiredInputManager != null)
            {
                // Uses default index 0, so the ControlMapper takes the first language entry when
                // no index was saved.
                controlMapper.language = languageControlsList[ESAsync.LoadGlobal("LanguageIndex", 0)];
            }
            yield break;
        }

        // Runs before the wait on ESAsync.Initialized because it reads the PNG files directly
        // through ES3.FileExists, File and PNG rather than through ESAsync.
        LoadSaveThumbnails();

        languageMenuCanvas.gameObject.SetActive(false);
        
        yield return new WaitUntil(delegate { return ESAsync.Initialized; });

        // On the first run the system language is detected and stored. Later runs reapply the
        // saved "GameLanguage" value, which defaults to "English".
        if (!ESAsync.KeyExistsGlobal("FirstStartLanguage"))
        {
            StartCoroutine(FirstStartLanguage());
        }
        else
        {
            SelectLanguage(ESAsync.LoadGlobal("GameLanguage", "English"));
        }

        if (controlMapper.gameObject.activeSelf && controlMapper.rewiredInputManager != null)
        {
            controlMapper.language = languageControlsList[ESAsync.LoadGlobal("LanguageIndex", 0)];
        }

        // Allows 2.5 seconds of intro before the main menu opens, then one more second before the
        // input maps come back on.
        yield return new WaitForSeconds(2.5f);
        EnableMainMenu();
        yield return new WaitForSeconds(1f);

        player.controllers.maps.SetAllMapsEnabled(true);

        // Creates an ExternalContentController only when none exists, so repeated Start calls
        // reuse the current one. The boss-rush content check follows.
        if (ExternalContentController.Controller == null)
        {
            new ExternalContentController().Initialize();    
        }
        ExternalContentController.Controller.CheckContent(ExternalContentType.BossRush);
    }

    public void Update()
    {
        #region Animations()

        if (!inGameMenu)
        {
            // File-menu input is read only while the file panel is open. It is ignored during the
            // panel's 1.5-second opening window, after a game start has begun and while the
            // difficulty dialog is up.
            if (fileMenuCanvas.GetInteger("status") == 1 && !loadingFileMenu && !startingGame && !onDifficultyTooltip)
            {
                if (player.GetButtonDown("UISubmit"))
                {
                    // Submit makes a three-way choice. With the start confirmation open it loads
                    // the file, with no dialog open it opens one, and with the delete confirmation
                    // open it confirms the delete.
                    if (onStartTooltip)
                    {
                        okStartFeedbacks?.PlayFeedbacks();
                        LoadFile(selectedFileNumber);
                    }
                    else if (!onDeleteTooltip)
                    {
                        // Disables every other file entry, so only the selected one (index
                        // selectedFileNumber - 1) stays interactive behind the dialog.
                        for (var i = 0; i < FileSelectables.Length; i++)
                        {
                            if (i != selectedFileNumber - 1)
                            {
                                FileSelectables[i].enabled = false;
                            }
                        }
                        // An empty slot leads to the difficulty dialog for a new game, and a slot
                        // with a save leads to the start confirmation. In both cases navigation is
                        // turned off on every entry so the cursor cannot leave the selection while
                        // the dialog is open.
                        if (!ESAsync.SlotExists(selectedFileNumber))
                        {
                            openDialogStartFeedbacks?.PlayFeedbacks();
                            tooltipDifficulty.SetActive(true);
                            foreach (var selectable in FileSelectables)
                            {
                                var navigation = selectable.navigation;
                                navigation.mode = Navigation.Mode.None;
                                selectable.navigation = navigation;
                            }

                            onDifficultyTooltip = true;
                        }
                        else
                        {
                            openDialogStartFeedbacks?.PlayFeedbacks();
                            tooltipStart.SetActive(true);
                            foreach (var selectable in FileSelectables)
                            {
                                var navigation = selectable.navigation;
                                navigation.mode = Navigation.Mode.None;
                                selectable.navigation = navigation;
                            }

                            onStartTooltip = true;
                        }
                    }
                    else
                    {
                        // Clears the flag before the coroutine starts, so a later submit cannot
                        // reach this delete branch again.
                        okRemoveFeedbacks?.PlayFeedbacks();
                        tooltipDelete.SetActive(false);
                        onDeleteTooltip = false;
                        StartCoroutine(DeleteFile());

                    }
                }
                else if (player.GetButtonDown("UICancel"))
                {
                    // Cancel undoes whichever confirmation is open by re-enabling all entries and
                    // restoring automatic navigation. With no dialog open it leaves the file menu,
                    // and the main menu reappears 0.8 seconds later.
                    if (onStartTooltip)
                    {
                        for (var i = 0; i < FileSelectables.Length; i++)
                        {
                            FileSelectables[i].enabled = true;
                        }
                        cancelStartFeedbacks?.PlayFeedbacks();
                        tooltipStart.SetActive(false);
                        onStartTooltip = false;
                        tooltipDelete.SetActive(false);
                        onDeleteTooltip = false;
                        foreach (var selectable in FileSelectables)
                        {
                            var navigation = selectable.navigation;
                            navigation.mode = Navigation.Mode.Automatic;
                            selectable.navigation = navigation;
                        }
                    }
                    else if (onDeleteTooltip)
                    {
                        for (var i = 0; i < FileSelectables.Length; i++)
                        {
                            FileSelectables[i].enabled = true;
                        }
                        cancelRemoveFeedbacks?.PlayFeedbacks();
                        tooltipDelete.SetActive(false);
                        onDeleteTooltip = false;
                        tooltipStart.SetActive(false);
                        onStartTooltip = false;
                        foreach (var selectable in FileSelectables)
                        {
                            var navigation = selectable.navigation;
                            navigation.mode = Navigation.Mode.Automatic;
                            selectable.navigation = navigation;
                        }
                    }
                    else
                    {
                        GoToMainMenu(0.8f);
                    }
                }
                else if (player.GetButtonDown("UIDelete"))
                {
                    // Delete opens its confirmation only for a slot that holds a save. On an empty
                    // slot the press does nothing.
                    if (ESAsync.SlotExists(selectedFileNumber))
                    {
                        for (var i = 0; i < FileSelectables.Length; i++)
                        {
                            if (i != selectedFileNumber - 1)
                            {
                                FileSelectables[i].enabled = false;
                            }
                        }
                        openDialogRemoveFeedbacks?.PlayFeedbacks();
                        tooltipDelete.SetActive(true);
                        foreach (var selectable in FileSelectables)
                        {
                            var navigation = selectable.navigation;
                            navigation.mode = Navigation.Mode.None;
                            selectable.navigation = navigation;
                        }
                        onDeleteTooltip = true;
                    }
                }
            }
            
        }

        // Status 1 or 2 means the options panel is showing with no submenu over it. While a
        // submenu is open the panel is at 3, so this block is skipped and cancel reaches only that
        // submenu's block below. Because this block runs before the submenu blocks, a submenu exit
        // that sets status 2 in this frame cannot trigger it in the same frame.
        if(optionsMenuCanvas.GetInteger("status") == 1 || optionsMenuCanvas.GetInteger("status") == 2)
        {
            if (player.GetButtonDown("UICancel"))
            {
                if (!inGameMenu)
                {
                    GoToMainMenu(0f);
                }
                else
                {
                    // With the keyboard as the last active controller this branch does nothing.
                    // GoBackInGameMenu performs the same steps without that condition.
                    if (!ReInput.controllers.GetLastActiveControllerType().Equals(ControllerType.Keyboard))
                    {
                        inGameContinue.SetActive(true);
                        inGameOptions.SetActive(true);
                        inGameHowToPlay.SetActive(true);
                        inGameDifficulty.SetActive(true);
                        inGameExit.SetActive(true);
                        DisableOptionsMenu();
                    }
                }
            }
        }

        // Cancel does not close the graphics submenu while either GraphicOptionsController static
        // press flag is set. Each submenu exit here is followed by ESAsync.SaveGame, so settings
        // changed in the submenu are saved.
        if (graphicMenuCanvas.GetInteger("status") == 1 && !GraphicOptionsController.PressedResolutionsStatic && !GraphicOptionsController.PressedFPSLimitStatic)
        {
            if (player.GetButtonDown("UICancel"))
            {
                ExitGraphicsMenu();
                ESAsync.SaveGame();
            }
           
        }

        // Same rule for game settings, which are held back while the language press flag is set.
        if (gameSettingsMenuCanvas.GetInteger("status") == 1 && !GameSettingsController.PressedLanguageStatic)
        {
            if (player.GetButtonDown("UICancel"))
            {
                ExitGameSettingsMenu();
                ESAsync.SaveGame();
            }
        }

        if (soundMenuCanvas.GetInteger("status") == 1 && !GameSettingsController.PressedLanguageStatic)
        {
            if (player.GetButtonDown("UICancel"))
            {
                ExitSoundMenu();
                ESAsync.SaveGame();
            }
        }

        #endregion
    }

    /// <summary>
    /// Button-driven counterpart of Update's cancel handling for the options panel and its
    /// submenus. It reads no input and has no controller-type condition. The block order gives the
    /// same single-step behaviour as in Update.
    /// </summary>
    public void GoBackInGameMenu()
    {
        if(optionsMenuCanvas.GetInteger("status") == 1 || optionsMenuCanvas.GetInteger("status") == 2)
        {
            if (!inGameMenu)
            {
                GoToMainMenu(0f);
            }
            else
            {
                inGameContinue.SetActive(true);
                inGameOptions.SetActive(true);
                inGameHowToPlay.SetActive(true);
                inGameDifficulty.SetActive(true);
                inGameExit.SetActive(true);
                DisableOptionsMenu();
            }
        }

        if (graphicMenuCanvas.GetInteger("status") == 1 && !GraphicOptionsController.PressedResolutionsStatic && !GraphicOptionsController.PressedFPSLimitStatic)
        {
            ExitGraphicsMenu();
            ESAsync.SaveGame();
        }

        if (gameSettingsMenuCanvas.GetInteger("status") == 1 && !GameSettingsController.PressedLanguageStatic)
        {
            ExitGameSettingsMenu();
            ESAsync.SaveGame();
        }

        if (soundMenuCanvas.GetInteger("status") == 1 && !GameSettingsController.PressedLanguageStatic)
        {
            ExitSoundMenu();
            ESAsync.SaveGame();
        }
    }

    /// <summary>
    /// Maps 0, 1 and 2 to Easy, Normal and Hard, and any other index keeps the default Normal. The
    /// difficulty is stored on GameManager before LoadFile, and StartGameCoroutine writes it into
    /// the new save after its 4-second wait.
    /// </summary>
    public void StartNewGame(int difficultyIndex)
    {
        // Dificultades: 0=Easy, 1=Normal, 2=Hard
        Difficulty difficultyLevel = Difficulty.Normal;
        if (difficultyIndex == 0)
        {
            difficultyLevel = Difficulty.Easy;
        }
        if(difficultyIndex == 1)
        {
            difficultyLevel = Difficulty.Normal;
        }
        if (difficultyIndex == 2)
        {
            difficultyLevel = Difficulty.Hard;
        }

        okStartFeedbacks?.PlayFeedbacks();

        PersistentSingleton<GameManager>.Instance._difficulty = difficultyLevel;

        tooltipDifficulty.SetActive(false);
        LoadFile(selectedFileNumber);
    }

    /// <summary>
    /// Closing the difficulty dialog happens one frame later, through the coroutine.
    /// </summary>
    public void CancelNewGame()
    {
        StartCoroutine(CancelNewGameCoroutine());
    }

    private IEnumerator CancelNewGameCoroutine()
    {
        // Waiting one frame keeps onDifficultyTooltip set for the rest of this frame. That stops
        // the same press from also being read by Update's file-menu block once the flag drops.
        yield return null;
        for (var i = 0; i < FileSelectables.Length; i++)
        {
            FileSelectables[i].enabled = true;
        }
        cancelStartFeedbacks?.PlayFeedbacks();
        tooltipStart.SetActive(false);
        onStartTooltip = false;
        tooltipDelete.SetActive(false);
        onDeleteTooltip = false;
        tooltipDifficulty.SetActive(false);
        onDifficultyTooltip = false;
        foreach (var selectable in FileSelectables)
        {
            var navigation = selectable.navigation;
            navigation.mode = Navigation.Mode.Automatic;
            selectable.navigation = navigation;
        }

        // Returns focus to the selected file entry. This needs selectedFileNumber to be between 1
        // and FileSelectables.Length.
        EventSystem.current.SetSelectedGameObject(FileSelectables[selectedFileNumber - 1].gameObject);
    }

    /// <summary>
    /// Consumes GameManager's fromActivity flag. When the flag is set, GoToFileMenu is called and
    /// the flag is cleared.
    /// </summary>
    public void CheckFromActivity()
    {
        if (PersistentSingleton<GameManager>.Instance.fromActivity)
        {
            GoToFileMenu();
            PersistentSingleton<GameManager>.Instance.fromActivity = false;
        }
    }


    #region *****OPEN-CLOSE-MENUS-SECTION*****

    #region ---MAIN-SECTION---

    /// <summary>
    /// Acts only when the main menu is open and its current layer-0 state has played through
    /// (normalizedTime of 1 or more). Earlier calls are ignored rather than queued.
    /// </summary>
    public void GoToFileMenu()
    {
        //Check that menu is in Start state
        if (menuCanvas.GetInteger(Status) == 1)
        {
            //Wait for menu animation to end
            if (menuCanvas.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
            {
                DisableMainMenu();
                DisableLanguageMenu();
                EnableFileMenu();
            }
        }
    }

    #endregion

    #region ---OPTION-SECTION---

    /// <summary>
    /// ShadeOptionsMenu sets options status 3, which keeps Update's options block inactive while
    /// the submenu is open. Each Exit method sets it back to 2 and focuses a base-menu entry:
    /// control 3, sound 2, graphics 1, game settings 0.
    /// </summary>
    public void GoToControlMenu()
    {
        ShadeOptionsMenu();
        EnableControlMenu();
    }

    public void ExitControlMenu()
    {
        UnShadeOptionsMenu();
        DisableControlMenu();
        highlightOptionsController.FocusBaseMenu(3);
    }

    /// <summary>
    /// Records the file number and closes the file, main and language panels.
    /// </summary>
    public void GoToDeleteMenu(int fileNumber)
    {
        selectedFileNumber = fileNumber;
        DisableFileMenu();            
        DisableMainMenu();
        DisableLanguageMenu();
    }

    /// <summary>
    /// For the pause menu, the player and highlight controller are fetched again before the object
    /// is activated, so they are set even if this call is what first activates it. On the title
    /// screen, the file menu is closed only when the main menu is open and finished animating. The
    /// main and language panels are always closed.
    /// </summary>
    public void GoToOptionsMenu()
    {
        if (inGameMenu)
        {
            player = ReInput.players.GetPlayer(playerID);
            highlightOptionsController = GetComponent<HighlightOptionsController>();

            gameObject.SetActive(true);
        }
        else
        {
            if (menuCanvas.GetInteger(Status) == 1)
            {
                if (menuCanvas.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    DisableFileMenu();
                }
            }
            DisableMainMenu();
            DisableLanguageMenu();
        }

        EnableOptionsMenu();
    }

    #endregion

    #region ---RETURN-SECTION---

    /// <summary>
    /// Returns to the main menu immediately. The overload below applies the closing steps at once
    /// and delays only EnableMainMenu, by the given number of seconds.
    /// </summary>
    public void GoToMainMenu()
    {
        returnMenuFeedbacks?.PlayFeedbacks();
        DisableFileMenu();
        DisableOptionsMenu();
        DisableLanguageMenu();
        EnableMainMenu();
    }

    public void GoToMainMenu(float time)
    {
        returnMenuFeedbacks?.PlayFeedbacks();
        DisableFileMenu();
        DisableOptionsMenu();
        DisableLanguageMenu();
        // Invoke by name requires EnableMainMenu to stay a parameterless method of this class.
        Invoke(nameof(EnableMainMenu), time);
    }

    #endregion

    #region ---[OPTIONS-MENU]-SECTION---

    #region ---SOUND-SETTINGS-SECTION---

    public void GoToSoundMenu()
    {
        ShadeOptionsMenu();
        EnableSoundMenu();
        highlightOptionsController.FocusSoundMenu(0);
    }

    public void ExitSoundMenu()
    {
        UnShadeOptionsMenu();
        DisableSoundMenu();
        highlightOptionsController.FocusBaseMenu(2);
    }

    #endregion

    #region ---GRAPHIC-SETTINGS-SECTION---

    public void GoToGraphicMenu()
    {
        ShadeOptionsMenu();
        EnableGraphicMenu();
        highlightOptionsController.FocusGraphicsMenu(0);
    }

    public void ExitGraphicsMenu()
    {
        UnShadeOptionsMenu();
        DisableGraphicMenu();
        highlightOptionsController.FocusBaseMenu(1);
    }

    #endregion

    #region ---GAME-SETTINGS-SECTION---

    public void GoToGameSettingsMenu()
    {
        ShadeOptionsMenu();
        EnableGameSettingsMenu();
        highlightOptionsController.FocusGameSettingsMenu(0);
    }

    public void ExitGameSettingsMenu()
    {
        UnShadeOptionsMenu();
        DisableGameSettingsMenu();
        // Reapplies LanguageIndex to the ControlMapper in case it changed while game settings were
        // open. Without an input manager the mapper is left unchanged.
        if (controlMapper.rewiredInputManager != null)
        {
            controlMapper.language = languageControlsList[ESAsync.LoadGlobal("LanguageIndex", 0)];
        }
        highlightOptionsController.FocusBaseMenu(0);
    }

    #endregion

    #region ---LANGUAGE-SETTINGS-SECTION---

    /// <summary>
    /// Closes the main, options and language panels.
    /// </summary>
    public void GoToLanguageMenu()
    {
        DisableMainMenu();
        DisableOptionsMenu();
        DisableLanguageMenu();
    }

    #endregion

    #endregion

    #endregion

    #region *****FILE-SECTION*****

    #region ---COROUTINES---

    /// <summary>
    /// Coroutine behind a confirmed delete. It plays the file entry's delete animation, removes the
    /// slot, then restores the file menu and resets the slot's fog textures.
    /// </summary>
    private IEnumerator DeleteFile()
    {
        // Captured now, so the deleted slot and the reverted fog stay the same even if
        // selectedFileNumber changes during the waits.
        var fileNumber = selectedFileNumber;
        var selectedFileMenu = FileSelectables[selectedFileNumber - 1].GetComponentInParent<MainMenuFileController>();
        var selectedFileAnimator = FileSelectables[selectedFileMenu.fileNumber - 1].GetComponentInParent<Animator>();

        // Only proceeds when the file entry's animator is at status 1. Otherwise the coroutine
        // stops before touching the slot.
        if (selectedFileAnimator.GetInteger("status") != 1)
        {
            yield break;
        }

        selectedFileAnimator.SetBool("delete", true);
        // Yields DeleteSlot's result, then pauses 0.333 seconds before clearing the delete flag
        // and reinitialising the entry.
        yield return ESAsync.DeleteSlot(fileNumber);
        yield return new WaitForSeconds(0.333f);        

        selectedFileAnimator.SetBool("delete", false);

        selectedFileMenu.InitParameters();

        for (var i = 0; i < FileSelectables.Length; i++)
        {
            FileSelectables[i].enabled = true;
        }

        foreach (var selectable in FileSelectables)
        {
            var navigation = selectable.navigation;
            navigation.mode = Navigation.Mode.Automatic;
            selectable.navigation = navigation;
        }

        // Resets the fog last, after the entry and navigation have been restored.
        RevertFogOfWar(fileNumber);
    }

    /// <summary>
    /// Deletes slot fileNumber's fog PNGs and their backups, then copies the reference pixels into
    /// the slot's in-memory textures. Numbers outside 1 to 5 return before anything is cleared.
    /// </summary>
    private void RevertFogOfWar(int fileNumber)
    {
        Texture2D[] fileTextures;
        switch (fileNumber)
        {
            case 1:
                fileTextures = save1FogTextures;
                break;
            case 2:
                fileTextures = save2FogTextures;
                break;
            case 3:
                fileTextures = save3FogTextures;
                break;
            case 4:
                fileTextures = save4FogTextures;
                break;
            case 5:
                fileTextures = save5FogTextures;
                break;
            default:
                return;
        }    

        // Emptying MapUpdater.fogData drops fog loaded for any slot, so no stale data remains
        // alongside the reset textures.
        MapUpdater.fogData.Clear();

        for (int i = 0; i < fileTextures.Length; i++)
        {
            ES3.DeleteFile(Application.persistentDataPath + "/" + fileTextures[i].name + ".png");
            ES3.DeleteFile(Application.persistentDataPath + "/" + fileTextures[i].name + "-bck.png");
            // SetPixels needs referenceFogTexture[i] to have the same pixel count as
            // fileTextures[i]. Apply then uploads the new pixels to the GPU.
            fileTextures[i].SetPixels(referenceFogTexture[i].GetPixels());
            fileTextures[i].Apply();
        }
    }

    /// <summary>
    /// Returns true only when the PNG header at fogPath can be read and its size equals width by
    /// height. A missing file, an unreadable header or any other exception gives false.
    /// </summary>
    private bool CheckFogFileIntegrity(string fogPath, int width, int height)
    {
        bool hasValidData = false;

        try
        {
            var imageInfo = PNG.ReadImageInfo(fogPath);
            hasValidData = imageInfo.Cols == width && imageInfo.Rows == height;
        }
        catch (Exception)
        {
            // ignored
        }
        return hasValidData;
    }

    /// <summary>
    /// Loads slot fileNumber's fog into MapUpdater.fogData, keyed by texture name. For each
    /// texture, a valid main file is read and then copied over the backup. Failing that, a valid
    /// backup is copied over the main file and read. With neither, no entry is added. Slot numbers
    /// outside 1 to 5 return before fogData is cleared.
    /// </summary>
    private void LoadFogOfWar(int fileNumber)
    {
        Texture2D[] fileTextures;
        switch (fileNumber)
        {
            case 1:
                fileTextures = save1FogTextures;
                break;
            case 2:
                fileTextures = save2FogTextures;
                break;
            case 3:
                fileTextures = save3FogTextures;
                break;
            case 4:
                fileTextures = save4FogTextures;
                break;
            case 5:
                fileTextures = save5FogTextures;
                break;
            default:
                return;
        }

        // Cleared first so fog loaded for another slot is not kept.
        MapUpdater.fogData.Clear();

        foreach (var tex in fileTextures)
        {
            string fogPath = Application.persistentDataPath + "/" + tex.name + ".png";
            string fogBackUpPath = Application.persistentDataPath + "/" + tex.name + "-bck.png";

            // Both files are checked up front. For example, a missing main file with a backup at
            // the texture's size takes the restore branch.
            var fogOK = CheckFogFileIntegrity(fogPath, tex.width, tex.height);
            var fogBackupOK = CheckFogFileIntegrity(fogBackUpPath, tex.width, tex.height);
            try
            {
                if (fogOK)
                {
                    //Guarda las texturas de la niebla cuando tienen los datos correctos
                    Color[] fogPixels = PNG.Read(fogPath).GetPixels();
                    MapUpdater.fogData[tex.name] = fogPixels;

                    Debug.Log("Niebla " + tex.name + " cargada");

                    // Refreshes the backup only after the main file has passed the size check and
                    // been read, so a damaged main file never overwrites a good backup.
                    File.Copy(fogPath, fogBackUpPath, true);

                    Debug.Log("Realizado backup de " + tex.name);

                }
                else if (fogBackupOK)
                {
                    //Si la textura actual no cumple las cancterísticas necesarias loadea la textura de backup y lo copia a la textura original fogPath
                    File.Copy(fogBackUpPath, fogPath, true);

                    Debug.Log("Backup de " + tex.name + " restaurado");

                    //La textura queda reestablecida como cargada anteriormente de tal modo que despues lee la textura y la guarda en fogData
                    Color[] fogPixels = PNG.Read(fogPath).GetPixels();
                    MapUpdater.fogData[tex.name] = fogPixels;
                    Debug.Log("Niebla " + tex.name + " cargada");

                }
                else
                {
                    Debug.Log("Niebla " + tex.name + " no disponible. Se usara nuevo fichero");
                }

            }
            catch (Exception ex)
            {
                // A failure on one texture is logged and the loop continues with the next.
                Debug.LogError($"Error load Fog: {ex}");
            }
        }
    }

    #endregion

    #region ---JOBS---

    /// <summary>
    /// For each of the five GameManager thumbnail textures whose main PNG exists, the file is read.
    /// If the read fails, the "-bck" backup (when present) is copied over it, the file is read
    /// again and corruptSave is set. If the read succeeds, the backup is refreshed from it. Any
    /// texture obtained replaces the pixels of GameManager's texture. A slot with no main PNG is
    /// left untouched even if a backup exists.
    /// </summary>
    public void LoadSaveThumbnails()
    {
        Texture2D save1Thumbnail;

        // Paths follow one pattern: a texture named T maps to persistentDataPath + "/T.png", with
        // the backup at "/T-bck.png".
        if (ES3.FileExists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + ".png"))
        {
            // Tenemos que verificar si la informacion de la textura esta correcta y sino coger el backup

            // Obtenemos la textura
            try
            {
                save1Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + ".png");
            }
            catch (Exception)
            {
                save1Thumbnail = null;
            }

            if (save1Thumbnail == null)
            {
                try
                {
                    // Ahora verificamos si existe el backup y reemplazamos por la original
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + "-bck.png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + "-bck.png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + ".png", true);
                    }

                    // Seguimos con el proceso
                    save1Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + ".png");
                }
                catch (Exception)
                {
                    // File failed
                }

                // Raised for any failed main read, even when the backup read afterwards succeeds.
                PersistentSingleton<GameManager>.Instance.corruptSave = true;
            }
            else
            {
                // Reemplazamos el backup con la textura correcta
                try
                {
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + ".png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + ".png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + "-bck.png", true);
                    }
                }
                catch (Exception)
                {
                    // File failed
                }
            }

            // Actualizamos la textura real
            if (save1Thumbnail != null)
            {
                // Copies the pixels into GameManager's existing texture rather than replacing the
                // texture, so the sizes must match for SetPixels.
                PersistentSingleton<GameManager>.Instance.save1Thumbnail.SetPixels(save1Thumbnail.GetPixels());
                PersistentSingleton<GameManager>.Instance.save1Thumbnail.Apply();
            }
        }

        Texture2D save2Thumbnail;

        // Slot 2 repeats slot 1's steps with save2Thumbnail, and slots 3 to 5 do the same below.
        if (ES3.FileExists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + ".png"))
        {
            // Tenemos que verificar si la informacion de la textura esta correcta y sino coger el backup

            // Obtenemos la textura
            try
            {
                save2Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + ".png");
            }
            catch (Exception)
            {
                save2Thumbnail = null;
            }

            if (save2Thumbnail == null)
            {
                try
                {
                    // Ahora verificamos si existe el backup y reemplazamos por la original
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + "-bck.png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + "-bck.png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + ".png", true);
                    }

                    // Seguimos con el proceso
                    save2Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + ".png");
                }
                catch (Exception)
                {
                    // File failed
                }

                PersistentSingleton<GameManager>.Instance.corruptSave = true;
            }
            else
            {
                // Reemplazamos el backup con la textura correcta
                try
                {
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + ".png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + ".png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + "-bck.png", true);
                    }
                }
                catch (Exception)
                {
                    // File failed
                }
            }

            // Actualizamos la textura real
            if (save2Thumbnail != null)
            {
                PersistentSingleton<GameManager>.Instance.save2Thumbnail.SetPixels(save2Thumbnail.GetPixels());
                PersistentSingleton<GameManager>.Instance.save2Thumbnail.Apply();
            }
        }

        Texture2D save3Thumbnail;

        if (ES3.FileExists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + ".png"))
        {
            // Tenemos que verificar si la informacion de la textura esta correcta y sino coger el backup

            // Obtenemos la textura
            try
            {
                save3Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + ".png");
            }
            catch (Exception)
            {
                save3Thumbnail = null;
            }

            if (save3Thumbnail == null)
            {
                try
                {
                    // Ahora verificamos si existe el backup y reemplazamos por la original
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + "-bck.png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + "-bck.png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + ".png", true);
                    }

                    // Seguimos con el proceso
                    save3Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + ".png");
                }
                catch (Exception)
                {
                    // File failed
                }

                PersistentSingleton<GameManager>.Instance.corruptSave = true;
            }
            else
            {
                // Reemplazamos el backup con la textura correcta
                try
                {
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + ".png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + ".png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + "-bck.png", true);
                    }
                }
                catch (Exception)
                {
                    // File failed
                }
            }

            // Actualizamos la textura real
            if (save3Thumbnail != null)
            {
                PersistentSingleton<GameManager>.Instance.save3Thumbnail.SetPixels(save3Thumbnail.GetPixels());
                PersistentSingleton<GameManager>.Instance.save3Thumbnail.Apply();
            }
        }

        Texture2D save4Thumbnail;

        if (ES3.FileExists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + ".png"))
        {
            // Tenemos que verificar si la informacion de la textura esta correcta y sino coger el backup

            // Obtenemos la textura
            try
            {
                save4Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + ".png");
            }
            catch (Exception)
            {
                save4Thumbnail = null;
            }

            if (save4Thumbnail == null)
            {
                try
                {
                    // Ahora verificamos si existe el backup y reemplazamos por la original
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + "-bck.png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + "-bck.png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + ".png", true);
                    }

                    // Seguimos con el proceso
                    save4Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + ".png");
                }
                catch (Exception)
                {
                    // File failed
                }

                PersistentSingleton<GameManager>.Instance.corruptSave = true;
            }
            else
            {
                // Reemplazamos el backup con la textura correcta
                try
                {
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + ".png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + ".png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + "-bck.png", true);
                    }
                }
                catch (Exception)
                {
                    // File failed
                }
            }

            // Actualizamos la textura real
            if (save4Thumbnail != null)
            {
                PersistentSingleton<GameManager>.Instance.save4Thumbnail.SetPixels(save4Thumbnail.GetPixels());
                PersistentSingleton<GameManager>.Instance.save4Thumbnail.Apply();
            }
        }

        Texture2D save5Thumbnail;

        if (ES3.FileExists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + ".png"))
        {
            // Tenemos que verificar si la informacion de la textura esta correcta y sino coger el backup

            // Obtenemos la textura
            try
            {
                save5Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + ".png");
            }
            catch (Exception)
            {
                save5Thumbnail = null;
            }

            if (save5Thumbnail == null)
            {
                try
                {
                    // Ahora verificamos si existe el backup y reemplazamos por la original
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + "-bck.png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + "-bck.png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + ".png", true);
                    }

                    // Seguimos con el proceso
                    save5Thumbnail = PNG.Read(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + ".png");
                }
                catch (Exception)
                {
                    // File failed
                }

                PersistentSingleton<GameManager>.Instance.corruptSave = true;
            }
            else
            {
                // Reemplazamos el backup con la textura correcta
                try
                {
                    if (File.Exists(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + ".png"))
                    {
                        File.Copy(Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + ".png", Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + "-bck.png", true);
                    }
                }
                catch (Exception)
                {
                    // File failed
                }
            }

            // Actualizamos la textura real
            if (save5Thumbnail != null)
            {
                PersistentSingleton<GameManager>.Instance.save5Thumbnail.SetPixels(save5Thumbnail.GetPixels());
                PersistentSingleton<GameManager>.Instance.save5Thumbnail.Apply();
            }
        }

    }

    /// <summary>
    /// Starts the game only once: while startingGame is true, repeated calls from submit or
    /// StartNewGame are ignored.
    /// </summary>
    public void LoadFile(int fileNumber)
    {
        if (!startingGame)
        {
            StartCoroutine(StartGameCoroutine(fileNumber));
        }        
    }

    /// <summary>
    /// Locks navigation, plays the start feedback and animation, waits 4 seconds, then binds the
    /// slot. It then takes one of three routes: an active boss rush, an existing save or a new
    /// game.
    /// </summary>
    private IEnumerator StartGameCoroutine(int fileNumber)
    {
        startingGame = true;

        foreach (var selectable in FileSelectables)
        {
            var navigation = selectable.navigation;
            navigation.mode = Navigation.Mode.None;
            selectable.navigation = navigation;
        }

        startGameFeedbacks?.PlayFeedbacks();
        _animator.SetInteger("status", 1);

        yield return new WaitForSeconds(4f);

        // For slot 2 these become "Save2" and "Save2/SaveFile.es3".
        PersistentSingleton<GameManager>.Instance.ActualFolderName = $"{SaveFolderName}{fileNumber}";

        PersistentSingleton<GameManager>.Instance.ActualFileName = $"{SaveFolderName}{fileNumber}/{SaveFileName}";

        // Set before any of the lookups below.
        ESAsync.SetCurrentSlot(fileNumber);

        if (BossRushManager.BossRushOnCourse())
        {
            // A boss rush switches to slot fileNumber + 6 before loading the pre-fight room. For
            // example, file 2 uses slot 8.
            ESAsync.SetCurrentSlot(fileNumber + 6);
            PersistentSingleton<GameManager>.Instance.fromMainMenu = true;
            LevelManager.Instance.GotoLevel("BossRushPreFightRoom");
        }
        else if (ESAsync.KeyExists("ActualSceneName"))
        {
            PersistentSingleton<GameManager>.Instance.fromMainMenu = true;

            if (ESAsync.KeyExists("ActualMiniThronePath"))
            {
                // Copies the saved mini-throne path to the "GoToMiniThronePath" key, defaulting to
                // "" if it cannot be read.
                ESAsync.Save("GoToMiniThronePath", ESAsync.Load("ActualMiniThronePath", ""));
            }

            // Patches old saves before fog and persistent data are loaded, so LoadPersistentData
            // sees the added keys.
            CrashedBeforeTownSave();
            LoadFogOfWar(fileNumber);

            // The scene name and entry point come from the save, with "" and 0 as fallbacks.
            PersistentSingleton<GameManager>.Instance.StorePointsOfEntry(ESAsync.Load("ActualSceneName", ""), ESAsync.Load("ActualSceneEntryPoint", 0), Character.FacingDirections.Right);
            PersistentSingleton<GameManager>.Instance.LoadPersistentData();

            LevelManager.Instance.GotoLevel(ESAsync.Load("ActualSceneName", ""));
        }
        else
        {
            // For a new game, the skill reset starts as a coroutine on this component. The
            // starting values are then written before LoadPersistentData, so that call reads them.
            StartCoroutine(PersistentSingleton<GameManager>.Instance.GetComponent<ResetKingSkills>().ResetSkillCoroutine());
            // Guardamos por primera vez

            ESAsync.Save("difficulty", PersistentSingleton<GameManager>.Instance._difficulty);

            ESAsync.Save("ActualSceneEntryPoint", PersistentSingleton<GameManager>.Instance.thrones[6].entryPointIndex);
            ESAsync.Save("nHearts", 4);
            ESAsync.Save("nPercent", 0.008f);
            ESAsync.Save("CurrentProgress", 0);
            ESAsync.Save("ActualSceneName", "WOTFTown");
            ESAsync.Save("Throne.Discovered.WOTFTown", true);
            ESAsync.Save("nTexture", 6);

            PersistentSingleton<GameManager>.Instance.LoadPersistentData();
            // Clears any fog files left in this slot by an earlier save.
            RevertFogOfWar(fileNumber);

            // Route selection: GameManager's demo flag goes to "EntranceForge", skip-intro goes to
            // "WOTFTown" at entry 3, and otherwise newGameSceneName at entry 0. The first two
            // routes overwrite "ActualSceneName" again.
            if (PersistentSingleton<GameManager>.Instance.isDemoForge)
            {
                ESAsync.Save("ActualSceneName", "EntranceForge");
                ESAsync.Save("FGMain", true);
                _goToLevelEntryPoint.GoToNextLevelFromMap("EntranceForge", 0);
            }
            else if (PersistentSingleton<GameManager>.Instance.skipIntroCutscene)
            {
                ESAsync.Save("ActualSceneName", "WOTFTown");
                ESAsync.Save("WATown", true);
                PersistentSingleton<GameManager>.Instance.StorePointsOfEntry("WOTFTown", 3, Character.FacingDirections.Right);
                LevelManager.Instance.GotoLevel("WOTFTown");
            }
            else
            {
                PersistentSingleton<GameManager>.Instance.StorePointsOfEntry(newGameSceneName, 0, Character.FacingDirections.Right);
                LevelManager.Instance.GotoLevel(newGameSceneName);
            }

            // Saves after the level change is requested, including all the writes above.
            ESAsync.SaveGame();
        }
    }


    /// <summary>
    /// Saves without "StartGameFalling" get that key and five more progress keys set, while saves
    /// that already have it are left alone. Running this on every load therefore changes each save
    /// only once.
    /// </summary>
    private void CrashedBeforeTownSave()
    {
        //Arreglo crashing save previo
        if (!ESAsync.KeyExists("StartGameFalling")) //Comprueba si es una fecha previa a lanzar la intro radical
        {
            ESAsync.Save("StartGameFalling", true);
            ESAsync.Save("WOTFTownPower", true);
            ESAsync.Save("Quest.Quest13", 1);
            ESAsync.Save("Quest.Quest4", 1);
            ESAsync.Save("wotftitlesaw", true);
            ESAsync.Save("FirstFallRainDone", true);
        }
    }

    #endregion

    #region -QUIT-SECTION-

    /// <summary>
    /// Quits 5 seconds after the call, through a DOTween delayed call.
    /// </summary>
    public void QuitGame()
    {
        DOVirtual.DelayedCall(5f, () => { Application.Quit(); });
    }

    #endregion

    #region -SETTINGS-SECTION-

    /// <summary>
    /// GameManager's language is always set. The Localization component is updated, "GameLanguage"
    /// is saved globally and QuestManager is reloaded only when a Localization object exists in the
    /// scene. LanguageIndex is not written here.
    /// </summary>
    public void SelectLanguage(string language)
    {
        PersistentSingleton<GameManager>.Instance.gameLanguage = language;

        var localization = FindObjectOfType<Localization>();

        if (localization != null)
        {
            localization.SetActiveLanguage(language, true);
            localization.ActiveLanguage = language;
            ESAsync.SaveGlobal("GameLanguage", language);

            //Forzar a QuestManager a recargar la localizacion
            if (PersistentSingleton<QuestManager>.Instance != null)
            {
                PersistentSingleton<QuestManager>.Instance.ReloadLocalization();
            }
        }
    }

    /// <summary>
    /// Writes the four volume values from the SoundManager on GameManager's object to global keys.
    /// </summary>
    public void SaveSoundSettings()
    {
        ESAsync.SaveGlobal("musicVolume", PersistentSingleton<GameManager>.Instance.GetComponent<SoundManager>().MusicVolume);
        ESAsync.SaveGlobal("sfxVolume", PersistentSingleton<GameManager>.Instance.GetComponent<SoundManager>().SfxVolume);
        ESAsync.SaveGlobal("ambientVolume", PersistentSingleton<GameManager>.Instance.GetComponent<SoundManager>().AmbientVolume);
        ESAsync.SaveGlobal("dialogVolume", PersistentSingleton<GameManager>.Instance.GetComponent<SoundManager>().DialogVolume);
    }

    #endregion

    #endregion

    #region *****ACTIVATE-DESACTIVATE-SECTION*****

    #region ---MAIN-SECTION---

    /// <summary>
    /// Opening the panel also starts the 1.5-second input lockout through LoadingFileMenuCoroutine.
    /// </summary>
    public void EnableFileMenu()
    {
        fileLegend.SetActive(true);
        fileMenuCanvas.SetInteger(Status, 1);
        StartCoroutine(LoadingFileMenuCoroutine());
    }

    private IEnumerator LoadingFileMenuCoroutine()
    {
        loadingFileMenu = true;
        yield return new WaitForSeconds(1.5f);
        loadingFileMenu = false;
    }

    /// <summary>
    /// Acts only if the panel is open, so the return feedback does not play for a panel that is
    /// already closed.
    /// </summary>
    public void DisableFileMenu()
    {
        if (fileMenuCanvas.GetInteger(Status) == 1)
        {
            returnFormFileFeedbacks?.PlayFeedbacks();
            fileLegend.SetActive(false);
            fileMenuCanvas.SetInteger(Status, 0);
        }
    }

    /// <summary>
    /// Also switches animationMenuAnimator's "OnOff" flag on. DisableMainMenu switches it off.
    /// </summary>
    public void EnableMainMenu()
    {
        menuCanvas.SetInteger(Status, 1);
        animationMenuAnimator.SetBool("OnOff", true);
    }

    public void DisableMainMenu()
    {
        // Does nothing in the pause menu.
        if (inGameMenu)
        {
            return;
        }
        menuCanvas.SetInteger(Status, 0);
        animationMenuAnimator.SetBool("OnOff", false);
    }

    #endregion

    #region ---OPTION-SECTION---

    public void EnableOptionsMenu()
    {
        optionsMenuCanvas.SetInteger(Status, 1);
        highlightOptionsController.FocusBaseMenu(0);
    }

    /// <summary>
    /// Skipped when status is -1. Otherwise it plays the return feedback even if the panel is
    /// already at 0.
    /// </summary>
    public void DisableOptionsMenu()
    {
        if (optionsMenuCanvas.GetInteger(Status) != -1)
        {
            returnFormOptionsFeedbacks?.PlayFeedbacks();
            optionsMenuCanvas.SetInteger(Status, 0);
            optionsMenuCanvas.SetInteger(Focus, -1);
        }

    }

    /// <summary>
    /// Returns true when this object is inactive or the options panel is at status 0. Statuses 1, 2
    /// and 3 all count as open.
    /// </summary>
    public bool CheckOptionsMenu()
    {
        return !gameObject.activeSelf || optionsMenuCanvas.GetInteger(Status) == 0;
    }

    public void ShadeOptionsMenu()
    {
        optionsMenuCanvas.SetInteger(Status, 3);
    }

    public void UnShadeOptionsMenu()
    {
        optionsMenuCanvas.SetInteger(Status, 2);
    }

    #endregion

    #region ---[OPTIONS-MENU]-SECTION---

    #region ---SOUND-SETTINGS-SECTION---

    public void EnableSoundMenu()
    {
        soundMenuCanvas.SetInteger(Status, 1);
    }

    public void DisableSoundMenu()
    {
        soundMenuCanvas.SetInteger(Status, 0);
    }

    #endregion

    #region ---GRAPHIC-SETTINGS-SECTION---

    /// <summary>
    /// Opens the graphics panel. When a "renderScale" global exists, it also shows that value's
    /// localised label; a saved 7, for example, looks up "RenderScale.7".
    /// </summary>
    public void EnableGraphicMenu()
    {
        graphicMenuCanvas.SetInteger(Status, 1);
        GraphicOptionsController graphicOptionsController = GetComponent<GraphicOptionsController>();

        if (graphicOptionsController._renderScaleNumber != null)
        {
            if (ESAsync.KeyExistsGlobal("renderScale"))
            {
                graphicOptionsController._renderScaleNumber.text = Localization.GetLocalizedString($"RenderScale.{ESAsync.LoadGlobal<int>("renderScale", 9)}");
            }
        }

        CustomFocus();
        // Sets focus now and again after a delay of one frame's duration, so focus is applied once
        // more after the panel's children have had a frame to update.
        DOVirtual.DelayedCall(Time.deltaTime, () => { CustomFocus(); });
    }

    [Button]
    public void CustomFocus()
    {
        for (int i = 0; i < graphicMenuCanvas.transform.childCount; i++)
        {
            if (graphicMenuCanvas.transform.GetChild(i).gameObject.activeSelf)
            {
                GameObject graphicCategory = graphicMenuCanvas.transform.GetChild(i).gameObject;

                EventSystem.current.SetSelectedGameObject(null); //Limpia el evento seleccionado anterior
                EventSystem.current.SetSelectedGameObject(graphicCategory.transform.GetChild(0).gameObject); //Coge el primer hijo activo y pone el foco sobre él


                break;
            }
        }
    }

    public void DisableGraphicMenu()
    {
        graphicMenuCanvas.SetInteger(Status, 0);
    }

    #endregion

    #region ---GAME-SETTINGS-SECTION---

    public void EnableGameSettingsMenu()
    {
        gameSettingsMenuCanvas.SetInteger(Status, 1);
    }

    #endregion

    #region ---CONTROL-SETTINGS-SECTION---

    /// <summary>
    /// EnableControlMenu and DisableControlMenu both call Toggle, so they must alternate. Calling
    /// DisableControlMenu while the mapper is closed would open it.
    /// </summary>
    public void EnableControlMenu()
    {
        controlMapper.Toggle();
    }

    public void DisableGameSettingsMenu()
    {
        gameSettingsMenuCanvas.SetInteger(Status, 0);
    }

    public void DisableControlMenu()
    {
        controlMapper.Toggle();
    }

    #endregion

    #region ---LANGUAGE-SETTINGS-SECTION---

    public void EnableLanguageMenu()
    {
        languageMenuCanvas.SetInteger(Status, 1);
    }

    public void DisableLanguageMenu()
    {
        languageMenuCanvas.SetInteger(Status, 0);
    }

    #endregion

    #endregion

    #endregion

    #region *****SIMPLE-FUNCTIONS*****

    #region ---SETTERS---

    /// <summary>
    /// File numbers are 1-based, one more than the matching FileSelectables index.
    /// </summary>
    public void ChangeSelectedFile(int number)
    {
        selectedFileNumber = number;
    }

    #endregion

    /// <summary>
    /// Maps the system language to a name and an index into languageControlsList, using English and
    /// 0 for any language not listed. Once ESAsync has initialised, it stores the
    /// "FirstStartLanguage" flag so later starts take the saved-language branch. It then saves the
    /// index, applies the language and saves the game.
    /// </summary>
    public IEnumerator FirstStartLanguage()
    {
        string language = "English";
        int index = 0;

        if(Application.systemLanguage == SystemLanguage.English)
        {
            language = "English";
            index = 0;
        }
        else if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            language = "Spanish";
            index = 1;
        }
        else if (Application.systemLanguage == SystemLanguage.German)
        {
            language = "German";
            index = 2;
        }
        else if (Application.systemLanguage == SystemLanguage.French)
        {
            language = "French";
            index = 3;
        }
        else if (Application.systemLanguage == SystemLanguage.Portuguese)
        {
            language = "Portuguese";
            index = 4;
        }
        else if (Application.systemLanguage == SystemLanguage.Russian)
        {
            language = "Russian";
            index = 5;
        }
        else if (Application.systemLanguage == SystemLanguage.Japanese)
        {
            language = "Japanese";
            index = 6;
        }
        else if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
        {
            language = "Chinese";
            index = 7;
        }
        else if (Application.systemLanguage == SystemLanguage.ChineseTraditional)
        {
            language = "TraditionalChinese";
            index = 8;
        }
        else if (Application.systemLanguage == SystemLanguage.Italian)
        {
            language = "Italian";
            index = 9;
        }
        else
        {
            language = "English";
            index = 0;
        }

        yield return new WaitWhile(delegate { return !ESAsync.Initialized; });

        //FirstStartLanguage
        ESAsync.SaveGlobal("FirstStartLanguage", true);
        ESAsync.SaveGlobal("LanguageIndex", index);
        SelectLanguage(language);
        ESAsync.SaveGame(true);
    }

    #endregion

    /// <summary>
    /// Initialised empty, so Awake's loop has nothing to do when no objects are assigned.
    /// </summary>
    [SerializeField]
    private GameObject[] bossRushBackGroundArray = Array.Empty<GameObject>();
}
