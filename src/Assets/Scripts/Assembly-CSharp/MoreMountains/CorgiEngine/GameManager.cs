/*
 * Keeps game-wide state that survives scene loads: save-backed progress counters, options,
 * difficulty, throne respawn targets, per-level points of entry, and the pause and map states.
 * Awake sets up the ESAsync save slot and starts SceneLoaded and AspectRatio. Start parses the
 * scene config table, and SceneLoaded pulls persistent data once ESAsync reports Initialized.
 * Pause and Map toggle on Time.timeScale: on a running game they freeze time and reconfigure the
 * main camera and GUI canvas, and on a frozen one they raise UnPause or UnMap events, which return
 * through OnMMEvent to UnPause or UnMap. Those restore the camera mask captured in Awake, and the
 * _pauseMenuOpen, _selectMenuOpen and _inventoryOpen flags decide which menu event fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fungus;
using MoreMountains.Feedbacks;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using Scripts.Controller.AchievementControllers;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace MoreMountains.CorgiEngine
{
	/// <summary>
	/// This persistent singleton handles the game pause, and the points.
	/// You can store an instance of this object in each of your levels, and it'll pop automatically on Awake if it doesn't exist yet
	/// </summary>
	[AddComponentMenu("Corgi Engine/Managers/Game Manager")]
	public class GameManager : PersistentSingleton<GameManager>, MMEventListener<MMGameEvent>, MMEventListener<CorgiEngineEvent>, MMEventListener<CorgiEnginePointsEvent>
	{
		public string ActualFolderName = "SaveTest";
		public string ActualFileName = "SaveTest/SaveFile.es3";
		public CheckPoint LastThroneCheckPoint;
		/// <summary>
		/// Name of the respawn checkpoint. RespawninThrone compares it with throneName on throne
		/// checkpoints and with the object name on others, and after a scene change it is passed to
		/// GameObject.Find.
		/// </summary>
		public string LastThroneCheckPointOtherScene;
		/// <summary>
		/// An empty value means no throne is recorded. RespawninThrone then uses the level's
		/// current checkpoint, and ReloadDifficultyMode reloads the active scene instead.
		/// </summary>
		public string LastThroneScene;
		/// <summary>
		/// Cleared once the player has been placed. While it stays true, waitForSceneLoad keeps
		/// waiting for LastThroneScene to become active.
		/// </summary>
		public bool MustRespawninTrhone;
		public bool firstStart;
		public bool MustGoToInside;
		public CheckPoint LastMiniThroneCheckPoint;
		public bool KilledByBoss;
		
		/// <summary>
		/// Set by a NoPauseMenu pause. While it is true, PauseMenu-style Pause and Map calls return
		/// early, and UnPause or UnMap clear it.
		/// </summary>
		protected bool _inventoryOpen;
		protected bool _pauseMenuOpen;
		protected bool _selectMenuOpen;
		/// <summary>
		/// Blocks only the pausing direction of Pause and Map, while time is running; CantUnPause
		/// makes Pause return in both directions.
		/// </summary>
		protected bool _cantPause;
		protected bool _cantUnPause;
		protected bool _shopping;
		protected InventoryInputManager _inventoryInputManager;
		protected int _initialMaximumLives;
		protected int _initialCurrentLives;
		public bool _menuError;
		public bool fromActivity;
		public bool ageRestricted;
		public bool corruptSave;


		[Header("Character Internal")] 
		public bool introFreeze;
		
		public GameObject KingTinySoul;
		public GameObject KingNormalSoul;

		
		[Header("Level Debug")] 
		public bool LevelDebug;
		
		[Header("Timer")] 
		public bool timerStart;
		public float seconds;
		public float minutes;
		public float milisec;
		
		[Header("Death Counter")] 
		public int deathCount;
		public AchievementController achievements;

		[Header("Save Logo")] 
		public GameObject saveLogo;
		
		[Header("Options")] 
		public bool vibration;
		public bool fpsCounter;
		public int currentCoins;
		
		[Header("Potion")] 
		public GameObject potionPrefab;
		[Header("DarkPortal")] 
		public GameObject darkPortalPrefab;
		public int currentDarkMatter;
		public int currentAbilityPoints;
		public int currentPlayerLevel;
		public int hitsRecieved;
		public int currentSecrets;

		[Header("DarkMaterials")] 
		public int darkMaterials;
		
		[NonSerialized]
		private KingThrone _throneFrom;

		[NonSerialized]
		private KingThrone _throneTo;

		[Header("Scenes Config")]
		[SerializeField]
		private TextAsset sceneConfigFile;
		
		
		/// <summary>
		/// Shader property ID looked up once and written each frame by Update.
		/// </summary>
		private static readonly int UnscaledTime = Shader.PropertyToID("_UnscaledTime");
		
		public bool fromMainMenu;
		
		
		[Header("Save Thumbnails")]
		public Texture2D save1Thumbnail;
		public Texture2D save2Thumbnail;
		public Texture2D save3Thumbnail;
		public Texture2D save4Thumbnail;
		public Texture2D save5Thumbnail;
		
		
		/// <summary>
		/// NaughtyAttributes hides each of these four flags in the inspector only when all three of
		/// the other flags are set.
		/// </summary>
		[BoxGroup("Controller Legend Show")]
		[HideIf(EConditionOperator.And, "forcePlaystation", "forceXbox", "forceSwitch")] 
		public bool forceKeyboard;
		
		[BoxGroup("Controller Legend Show")]
		[HideIf(EConditionOperator.And, "forceKeyboard", "forceXbox", "forceSwitch")] 
		public bool forcePlaystation;
		
		[BoxGroup("Controller Legend Show")]
		[HideIf(EConditionOperator.And, "forcePlaystation", "forceKeyboard", "forceSwitch")] 
		public bool forceXbox;
		
		[BoxGroup("Controller Legend Show")]
		[HideIf(EConditionOperator.And, "forcePlaystation", "forceXbox", "forceKeyboard")] 
		public bool forceSwitch;

		[Header("Other Variables ReadOnly")]
		[ReadOnly]
		public bool inThrone;

		[ReadOnly] 
		public bool inStandUpThrone;
		
		[ReadOnly]
		public float StartSceneZCameraZoom;

		[ReadOnly]
		public GameObject PreviousCameraTriggerZoom;

		[ReadOnly]
		public Vector3 PreviousCameraTriggerZoomPosition;

		[ReadOnly]
		public bool InTriggerZoom;
		
		[HideInInspector]
		public bool loadingDiferentScene;
		[HideInInspector]
		public bool freezeKingGravityOff;
		[HideInInspector]
		public bool lvlUp;

		public bool IsBossRushMode = true;
		
		public BossDifficulty BossDifficulty = BossDifficulty.Mythic;

		public Difficulty _difficulty;
		
		public bool smoothControl;

		public int enemyDamageMultiplier = 1;
		/// <summary>
		/// Static and filled from Camera.main in Awake, then written back by UnPause and UnMap. If
		/// there was no main camera at Awake, it keeps its earlier or default value.
		/// </summary>
		private static LayerMask _defaultCameraMask;
		public string gameLanguage;
		public bool isDemoForge;
		public bool skipIntroCutscene;
		
		public static event OnChangeDifficultyStartDelegate OnChangeDifficultyStart;
		
		public static event OnChangeDifficultyEndDelegate OnChangeDifficultyEnd;
	
		public delegate void OnChangeDifficultyStartDelegate(Difficulty newDifficulty);

		public delegate void OnChangeDifficultyEndDelegate(Difficulty newDifficulty);
		
		public int Points { get; private set; }
		
		public bool Paused { get; set; }
		
		public bool StoredLevelMapPosition { get; set; }
		
		public Vector2 LevelMapPosition { get; set; }
		
		public Character StoredCharacter { get; set; }
		
		public List<PointsOfEntryStorage> PointsOfEntry { get; set; }

		[HideInInspector]
		public bool avoidPauseJump;
		
		[HideInInspector]
		public bool avoidNormalState;

		[HideInInspector]
		public string sceneToLoad;

		[Header("Currency")] 
		public bool canPickCoins = true;
		
		[Header("DarkMatter")] 
		public bool canPickDarkMatter = true;
		/// <summary>
		/// LoadPersistentData overwrites it from the save, falling back to 1060, the same value as
		/// baseRequiredDarkMatter.
		/// </summary>
		public int requiredDarkMatter = 1060;
		public int baseRequiredDarkMatter = 1060;
		public float decimalDivider = 25;

		[Header("Secrets")] 
		public int totalSecrets = 16;

		[Header("Thrones")] 
		public KingThrone[] thrones = Array.Empty<KingThrone>();

		[Header("TimeTrial")] 
		public TimeTrial[] timeTrials = Array.Empty<TimeTrial>();
		
		public float mobsLifeModifier = 0.37f;
		
		public bool haveVibration = true;
		public bool haveSubtitles = true;
		public bool haveDamageNumbers = true;

		private SceneConfig[] _sceneConfigs = Array.Empty<SceneConfig>();
		
		public delegate void OnPauseDelegate();

		/// the event to listen to to find out when the game gets paused
		public static event OnPauseDelegate OnPause;
		
		public delegate void OnResumeDelegate();

		/// the event to listen to to find out when the game gets resumed 
		public static event OnResumeDelegate OnResume;
		
		public delegate void OnOpenMenuDelegate();

		/// the event to listen to to find out when the map menu gets opened 
		public static event OnOpenMenuDelegate OnOpenMenu;
		
		public delegate void OnCloseMenuDelegate();

		/// the event to listen to to find out when the map menu gets closed 
		public static event OnCloseMenuDelegate OnCloseMenu;

		public bool firstSave = true;
		
		
		public MenuPauseController PauseMenu { get; set; }

		public bool PauseMenuOpen
		{
			get => _pauseMenuOpen;
			set => _pauseMenuOpen = value;
		}

		public bool SelectMenuOpen
		{
			get => _selectMenuOpen;
			set => _selectMenuOpen = value;
		}
		
		
		public bool CantPause
		{
			get => _cantPause;
			set => _cantPause = value;
		}
		
		public bool CantUnPause
		{
			get => _cantUnPause;
			set => _cantUnPause = value;
		}

		public bool Shopping
        {
            get => _shopping;
            set => _shopping = value;
        }

        public KingThrone ThroneFrom
        {
	        get => _throneFrom;
	        set => _throneFrom = value;
        }

        public KingThrone ThroneTo
        {
	        get => _throneTo;
	        set => _throneTo = value;
        }

        public SceneConfig[] SceneConfigs => _sceneConfigs;

        /// <summary>
        /// Matches the active scene's name against the parsed configs. LINQ First throws when no
        /// row matches, whereas CurrentSceneConfig2 uses FirstOrDefault and yields a default
        /// struct.
        /// </summary>
        public SceneConfig CurrentSceneConfig
        {
	        get => _sceneConfigs.First((sc) => SceneManager.GetActiveScene().name.Equals(sc.sceneName));
        }
        
        /// <summary>
		/// Initializes a static singleton instance of the game manager
		/// </summary>
		protected override void Awake()
		{
			// Captured before anything else can change the mask, so that UnPause and UnMap can
			// restore it after Pause added the UI layer or Map replaced the mask.
			if (Camera.main != null)
			{
				_defaultCameraMask = Camera.main.cullingMask;
			}

			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
			
			base.Awake();
			
			PointsOfEntry = new List<PointsOfEntryStorage>();

			firstStart = true;

			avoidNormalState = false;
			
			Application.lowMemory += OnLowMemory;

			// The save system is reset, initialized and pointed at slot 0 only when this object
			// belongs to the intro scene or is itself the current Instance.
			if (gameObject.scene.name.Equals("TelvitorStudioIntro") || Instance == this)
			{
				ESAsync.ResetInitialized();
				ESAsync.Initialize();
				ESAsync.SetCurrentSlot(0);
			}

			// Goes through Instance rather than this, so the saved difficulty (kept as the default
			// if absent) and both coroutines land on whichever object Instance returns after
			// base.Awake.
			Instance._difficulty = ESAsync.Load("difficulty", Instance._difficulty);
			
			Instance.StartCoroutine(Instance.SceneLoaded());
			Instance.StartCoroutine(Instance.AspectRatio());
		}

		
		private void XboxInitialize()
		{
		}
		
		
		private IEnumerator XboxAddUser()
		{
			
			yield return null;
		}

		private void Start()
		{
			// Splits the text asset into non-empty lines and each line into comma-separated
			// columns. AsOrdered keeps file order despite the parallel query.
			var configs = sceneConfigFile.text.Split('\n').AsParallel().AsOrdered().Where(line => !line.Equals(string.Empty))
				.Select(line => line.Split(',')).ToArray();

			// Row 0 is treated as a header and skipped, so the array holds one fewer entry than
			// the non-empty line count.
			_sceneConfigs = new SceneConfig[configs.Length - 1];

			for (var i = 1; i < configs.Length; i++)
			{
				SceneConfig sceneConfig = default;

				sceneConfig.sceneName = configs[i][0];
				// Columns are name, zone level and world map zone name. For example,
				// "Forest,2.5,West" gives zoneLevel 2.5, and an unparseable level such as "x"
				// falls back to 1.
				sceneConfig.zoneLevel = float.TryParse(configs[i][1], out var zoneLevel) ? zoneLevel : 1;
				sceneConfig.worldMapZoneName = configs[i][2];

				_sceneConfigs[i - 1] = sceneConfig;
			}

			StartCoroutine(OptionsCoroutine());
		}

		public void OnLowMemory()
		{
			Resources.UnloadUnusedAssets();
		}
		
		private IEnumerator OptionsCoroutine()
		{
			// Waits until ESAsync is initialized; each global option defaults to true when it has
			// not been saved.
			yield return new WaitWhile(() => !ESAsync.Initialized);
			
			haveSubtitles = ESAsync.LoadGlobal("HaveSubtitles", true);
			haveVibration = ESAsync.LoadGlobal("HaveVibration", true);
			haveDamageNumbers = ESAsync.LoadGlobal("HaveDamageNumbers", true);
			smoothControl = ESAsync.LoadGlobal("HaveSmoothControls", true);
		}
		
		public IEnumerator SceneLoaded()
		{
			// Forces normal time, because a scene may have been left while paused with timeScale
			// at 0.
			Time.timeScale = 1f;

			// Waiting one frame lets scene objects such as Localization finish their own setup,
			// and lets Start fill _sceneConfigs before the lookup at the end.
			yield return null;

			var localization = FindObjectOfType<Localization>();
			
			// An empty gameLanguage leaves the scene's Localization language untouched.
			if (localization != null && gameLanguage != "")
			{
				localization.SetActiveLanguage(gameLanguage, true);
				localization.ActiveLanguage = gameLanguage;
			}
			
			GetComponent<PipelinesManager>()?.SwitchPipeline();
			
			// Menus, the intro, the loading screen and the credits skip the save load; every other
			// scene waits for ESAsync, then loads progress and the quest stage.
			if (SceneManager.GetActiveScene().name != "MainMenuV2" && SceneManager.GetActiveScene().name != "TelvitorStudioIntro"
			    && SceneManager.GetActiveScene().name != "LoadingScreenTutorial" && SceneManager.GetActiveScene().name != "FinalCredits")
			{
				achievements = AchievementController.Achievements;
				
				yield return new WaitUntil(() => ESAsync.Initialized);
				
				LoadPersistentData();
				
				PersistentSingleton<QuestManager>.Instance.LoadStageAndLocalization();
			}

			// FirstOrDefault leaves a default SceneConfig when the active scene has no row, rather
			// than throwing like CurrentSceneConfig.
			CurrentSceneConfig2 = _sceneConfigs.FirstOrDefault((sc) => SceneManager.GetActiveScene().name.Equals(sc.sceneName));
		}

		private IEnumerator AspectRatio()
		{
			// Runs after the first frame has rendered, then clears it to black so that the bars
			// outside the new viewport start black.
			yield return new WaitForEndOfFrame();
			
			GL.Clear(true, true, Color.black);
			
			float targetaspect = 16.0f / 9.0f;
			// The window ratio relative to 16:9. At 1920x1200 it is 1.6 / 1.778 = 0.9, giving a
			// full-width rect of height 0.9 with y 0.05 (bars top and bottom). At 2560x1080 it is
			// 1.333, giving width 0.75 with x 0.125 (bars on the sides).
			float windowaspect = (float) Screen.width / (float) Screen.height / targetaspect;

			Rect rect = Rect.zero;

			if (windowaspect < 1)
			{
				rect.width = 1f;
				rect.height = windowaspect;
				rect.x = 0;
				rect.y = (1 - windowaspect) / 2;
			}
			else
			{
				float scaleheight = 1.0f / windowaspect;

				rect.width = scaleheight;
				rect.height = 1.0f;
				rect.x = (1 - scaleheight) / 2;
				rect.y = 0;
			}
			
			// Includes inactive cameras, so cameras enabled later already carry the rect; cameras
			// created afterwards do not.
			var cameras = FindObjectsOfType<Camera>(true);
			
			foreach (var camera in cameras)
			{
				camera.rect = rect;
			}
		}
		
		public IEnumerator ForbidPauseForSecondsCoroutine(float seconds)
		{
			CantPause = true;
			
			// WaitForSeconds runs on scaled time, so the countdown stalls while the game is paused
			// at timeScale 0.
			yield return new WaitForSeconds(seconds);
			
			CantPause = false;
		}

		public SceneConfig CurrentSceneConfig2;

		public void LoadKingSkills()
		{
			GetComponent<ResetKingSkills>().LoadSkills();
		}

		public void LoadPersistentData() 
		{
			// Starts the skill reset as a coroutine, so it finishes after the loads below and not
			// before them.
			StartCoroutine(GetComponent<ResetKingSkills>().ResetSkillCoroutine());
			
			_difficulty = ESAsync.Load("difficulty", _difficulty);
			
			currentCoins = ESAsync.Load("Currency.CurrentCoins", 0);
			
			currentDarkMatter = ESAsync.Load("DarkMatter.CurrentDarkMatter", 0);
			// Each Load falls back to its second argument when the key is absent, so a fresh save
			// starts at zero with 1060 required dark matter.
			requiredDarkMatter = ESAsync.Load("DarkMatter.RequiredDarkMatter", 1060);
			currentAbilityPoints = ESAsync.Load("DarkMatter.CurrentAbilityPoints", 0);
			currentPlayerLevel = ESAsync.Load("DarkMatter.CurrentPlayerLevel", 0);

			currentSecrets = ESAsync.Load("currentSecretsPlaceholder", 0);
			darkMaterials = ESAsync.Load("darkMaterials", 0);
			
			deathCount = ESAsync.Load("Progress.deathCounter", 0);
			hitsRecieved = ESAsync.Load("HitsRecieved", 0);

			// Granted on every load, so the first item slot is always available once data has been
			// loaded.
			KingPerks.AcquirePerk(KingPerks.PerkId.ItemSlot1);
			
			foreach (var kingThrone in thrones)
			{
				// A throne counts as available only if its scene's "Throne.Discovered" key was
				// saved as true.
				kingThrone.available = ESAsync.Load($"Throne.Discovered.{kingThrone.sceneName}", false);
			}
		}

		private void Update()
		{
			// Gives shaders a clock that keeps advancing while Time.timeScale is 0 during pause or
			// map.
			Shader.SetGlobalFloat(UnscaledTime, Time.unscaledTime);
		}

		/// <summary>
		/// Resets the game manager to its initial state - no points
		/// </summary>
		public virtual void Reset()
		{
			Points = 0;
			
			// Restores timeScale to 1 through the time scale event before Paused is cleared and
			// points are refreshed.
			MMTimeScaleEvent.Trigger(MMTimeScaleMethods.Set, 1f, 0f, false, 0f, false);

			Paused = false;
			
			Singleton<GUIManager>.Instance.RefreshPoints();
			PointsOfEntry.Clear();
		}

		public void RespawninThrone()
		{
			// An empty LastThroneScene means no throne has been recorded, so the player is
			// respawned at the level's current checkpoint.
			if (LastThroneScene != "")
			{
				var scene = SceneManager.GetActiveScene();
				// For a throne in another scene, the level is loaded and waitForSceneLoad places
				// the player once that scene becomes active.
				if (scene.name != LastThroneScene)
				{
					loadingDiferentScene = true;
					Singleton<LevelManager>.Instance.GotoLevel(LastThroneScene);
					StartCoroutine(waitForSceneLoad());
				}
				else
				{
					
					// Throne checkpoints are matched by throneName and all others by their object
					// name.
					var checkpoint = Singleton<LevelManager>.Instance.Checkpoints.FirstOrDefault(
						(cp) => (cp.throne ? cp.throneName : cp.name)
							.Equals(LastThroneCheckPointOtherScene));
					
					// If no checkpoint matches, nothing is spawned and MustRespawninTrhone stays
					// true.
					if (checkpoint != null)
					{
						if (checkpoint.throne)
						{
							LastThroneCheckPoint = checkpoint;
						}
						else if (checkpoint.miniThrone)
						{
							LastMiniThroneCheckPoint = checkpoint;
							
						}
							
						checkpoint.SpawnPlayer(Singleton<LevelManager>.Instance.Players[0]);
						// Respawning at a throne also refills health to its initial value.
						KingVariables._health.CurrentHealth = KingVariables._health.InitialHealth;
						MustRespawninTrhone = false;
					}
				}
			}
			else
			{
				Singleton<LevelManager>.Instance.CurrentCheckPoint.SpawnPlayer(
					Singleton<LevelManager>.Instance.Players[0]);
				MustRespawninTrhone = false;
			}
		}

		private IEnumerator waitForSceneLoad()
		{
			// The loop ends either when the target scene is active or when something else has
			// cleared MustRespawninTrhone, which cancels the respawn.
			while (SceneManager.GetActiveScene().name != LastThroneScene &&
			       (MustRespawninTrhone))
			{
				yield return null;
			}

			if (SceneManager.GetActiveScene().name == LastThroneScene &&
			    (MustRespawninTrhone))
			{
				// Looks up the checkpoint by GameObject name in the newly loaded scene, spawns the
				// player there and refills health.
				var thronePosition = GameObject.Find(LastThroneCheckPointOtherScene).GetComponent<CheckPoint>();

				LastThroneCheckPoint = thronePosition;
				LastThroneCheckPoint.SpawnPlayer(Singleton<LevelManager>.Instance.Players[0]);
				KingVariables._theKing.GetComponent<Health>().CurrentHealth = KingVariables._theKing.GetComponent<Health>().InitialHealth;
			}
			
			MustRespawninTrhone = false;
		}

		public virtual void ReloadDifficultyMode()
		{
			// Listeners get the new difficulty before the reload begins and again in
			// ChangeDifficultyCoroutine once it has finished.
			OnChangeDifficultyStart?.Invoke(Instance._difficulty);
			
			if (LastThroneScene != "")
			{
				StartCoroutine(ChangeDifficultyCoroutine(LastThroneScene, true));
			}
			else
			{
				StartCoroutine(ChangeDifficultyCoroutine(SceneManager.GetActiveScene().name, false));
			}
		}

		private IEnumerator ChangeDifficultyCoroutine(string sceneName, bool throneScene)
		{
			Singleton<LevelManager>.Instance.GotoLevel(sceneName);

			Scene scene;

			// Polls each frame until the target scene is active and it is the only loaded scene,
			// so any loading scene has been unloaded before the king is moved.
			do
			{
				yield return null;

				scene = SceneManager.GetActiveScene();
			} while (scene.name != sceneName || SceneManager.sceneCount > 1);

			if (throneScene)
			{
				scene = SceneManager.GetActiveScene();
				
				if (scene.name == LastThroneScene)
				{
					var thronePosition = GameObject.Find(LastThroneCheckPointOtherScene).GetComponent<CheckPoint>();

					LastThroneCheckPoint = thronePosition;
					// Unlike a respawn, this only moves the character to the throne; health is not
					// reset.
					KingVariables._Character.transform.position = LastThroneCheckPoint.transform.position;
				}
			}
			
			OnChangeDifficultyEnd?.Invoke(Instance._difficulty);
			
			// Difficulty is changed from the pause menu, so the change ends by leaving the pause
			// state.
			UnPause(PauseMethods.PauseMenu);
		}

		/// <summary>
		/// Adds the specified amount of points to the current game manager's score
		/// </summary>
		/// <param name="pointsToAdd">Points to add.</param>
		public virtual void AddPoints(int pointsToAdd)
		{
			Points += pointsToAdd;
			Singleton<GUIManager>.Instance.RefreshPoints();
		}

		/// <summary>
		/// Sets the point's total to the specified value.
		/// </summary>
		/// <param name="points">Points.</param>
		public virtual void SetPoints(int points)
		{
			Points = points;
			Singleton<GUIManager>.Instance.RefreshPoints();
		}

		protected virtual void SetActiveInventoryInputManager(bool status)
		{
			_inventoryInputManager = FindObjectOfType<InventoryInputManager>();
			
			if (_inventoryInputManager != null)
			{
				_inventoryInputManager.enabled = status;
			}
		}

		public virtual void Pause(PauseMethods pauseMethod = PauseMethods.PauseMenu)
		{
			// A PauseMenu request while the inventory holds the pause is ignored, so the pause
			// menu cannot stack on the inventory.
			if ((CantPause && Time.timeScale > 0f) || CantUnPause)
			{
				return;
			}

			if (pauseMethod == PauseMethods.PauseMenu && _inventoryOpen)
			{
				return;
			}

            // A running game is frozen here. An already frozen game instead raises the UnPause
            // event, which OnMMEvent routes to UnPause, so repeated calls toggle.
            if (Time.timeScale > 0f)
			{
				// pause
				var mainCamera = Camera.main;
				
				if (mainCamera != null)
				{
					// Adds the UI layer to the camera, and the canvas moves into camera space at
					// distance 1, so the UI renders through the main camera while post-processing
					// is off.
					mainCamera.cullingMask |= LayerMask.GetMask("UI");

					if (mainCamera.TryGetComponent(out UniversalAdditionalCameraData cameraData))
					{
						cameraData.renderPostProcessing = false;
					}

					if (Singleton<GUIManager>.Instance != null && Singleton<GUIManager>.Instance.MainCanvas != null)
					{
						Singleton<GUIManager>.Instance.MainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
						Singleton<GUIManager>.Instance.MainCanvas.worldCamera = mainCamera;
						Singleton<GUIManager>.Instance.MainCanvas.planeDistance = 
			                	1f;
					}
				}

				Time.timeScale = 0f;
				PersistentSingleton<GameManager>.Instance.Paused = true;
				KingVariables._kingAnimator.SetBool("Pause", true);

				if (Singleton<GUIManager>.Instance != null && pauseMethod == PauseMethods.PauseMenu)
				{
					Singleton<GUIManager>.Instance.SetPause(true);
					_pauseMenuOpen = true;
					SetActiveInventoryInputManager(false);
				}

				if (pauseMethod == PauseMethods.NoPauseMenu)
				{
					// Marks the pause as owned by the inventory, which blocks menu pauses until
					// UnPause or UnMap clears the flag.
					_inventoryOpen = true;
				}

				OnPause?.Invoke();
			}
			else
			{
				// unpause
				CorgiEngineEvent.Trigger(CorgiEngineEventTypes.UnPause);
			}
			
			// Runs for both pausing and unpausing, so the character's pause state is flipped on
			// each call.
			Singleton<LevelManager>.Instance.ToggleCharacterPause();
		}

		public virtual void UnPause(PauseMethods pauseMethod = PauseMethods.PauseMenu)
		{
			var mainCamera = Camera.main;
			
			if (mainCamera != null)
			{
				// Restores the mask captured in Awake and turns orthographic off, undoing both
				// Pause and Map.
				mainCamera.cullingMask = _defaultCameraMask;
				mainCamera.orthographic = false;
				
				if (mainCamera.TryGetComponent(out UniversalAdditionalCameraData cameraData))
				{
					cameraData.renderPostProcessing = true;
				}
				
				if (Singleton<GUIManager>.Instance != null && Singleton<GUIManager>.Instance.MainCanvas != null)
				{
					Singleton<GUIManager>.Instance.MainCanvas.renderMode =
						RenderMode.ScreenSpaceOverlay;
				}
			}

			Time.timeScale = 1f;
			PersistentSingleton<GameManager>.Instance.Paused = false;
			// The animator's Pause flag is cleared a few frames later rather than at once, so the
			// character does not resume movement on the same frame.
			StartCoroutine(DisableAnimatorPause()); // fix for movement after unpausing

			if (Singleton<GUIManager>.Instance != null && pauseMethod == PauseMethods.PauseMenu)
			{
				Singleton<GUIManager>.Instance.SetPause(false);
				SetActiveInventoryInputManager(true);

				// OnResume is raised when the pause menu was open and OnCloseMenu when the select
				// or map menu was; both flags are then reset.
				if (_pauseMenuOpen)
				{
					OnResume?.Invoke();
				}
				else if (_selectMenuOpen)
				{
					OnCloseMenu?.Invoke();
				}
				
				_pauseMenuOpen = false;
				_selectMenuOpen = false;
			}

			if (_inventoryOpen)
			{
				_inventoryOpen = false;
			}
		}

		public virtual void Map(PauseMethods pauseMethod = PauseMethods.PauseMenu)
		{
			// Unlike Pause, CantUnPause does not block Map.
			if ((CantPause && Time.timeScale > 0f))
			{
				return;
			}

			if (pauseMethod == PauseMethods.PauseMenu && _inventoryOpen)
			{
				return;
			}

			if (Time.timeScale > 0f)
			{
				// pause
				var mainCamera = Camera.main;
				
				if (mainCamera != null)
				{
					// The camera renders only the UI layer, in orthographic mode, for the map
					// view.
					mainCamera.cullingMask = LayerMask.GetMask("UI");
					mainCamera.orthographic = true;

					if (mainCamera.TryGetComponent(out UniversalAdditionalCameraData cameraData))
					{
						cameraData.renderPostProcessing = false;
					}

					if (Singleton<GUIManager>.Instance != null && Singleton<GUIManager>.Instance.MainCanvas != null)
					{
						Singleton<GUIManager>.Instance.MainCanvas.renderMode = RenderMode.ScreenSpaceCamera;
						Singleton<GUIManager>.Instance.MainCanvas.worldCamera = mainCamera;
						Singleton<GUIManager>.Instance.MainCanvas.planeDistance = 
							1f;
					}
				}

				Time.timeScale = 0f;
				PersistentSingleton<GameManager>.Instance.Paused = true;
				KingVariables._kingAnimator.SetBool("Pause", true);

				if (Singleton<GUIManager>.Instance != null && pauseMethod == PauseMethods.PauseMenu)
				{
					Singleton<GUIManager>.Instance.SetMap(true);
					_selectMenuOpen = true;
					SetActiveInventoryInputManager(false);
				}

				if (pauseMethod == PauseMethods.NoPauseMenu)
				{
					_inventoryOpen = true;
				}

				OnOpenMenu?.Invoke();
			}
			else
			{
				// unpause
				CorgiEngineEvent.Trigger(CorgiEngineEventTypes.UnMap);
			}
			
			Singleton<LevelManager>.Instance.ToggleCharacterPause();
		}

		public virtual void UnMap(PauseMethods pauseMethod = PauseMethods.PauseMenu)
		{
			var mainCamera = Camera.main;
			
			if (mainCamera != null)
			{
				mainCamera.cullingMask = _defaultCameraMask;
				mainCamera.orthographic = false;
				
				if (mainCamera.TryGetComponent(out UniversalAdditionalCameraData cameraData))
				{
					cameraData.renderPostProcessing = true;
				}
				
				if (Singleton<GUIManager>.Instance != null && Singleton<GUIManager>.Instance.MainCanvas != null)
				{
					Singleton<GUIManager>.Instance.MainCanvas.renderMode =
						RenderMode.ScreenSpaceOverlay;
				}
			}
			
			Time.timeScale = 1f;
			PersistentSingleton<GameManager>.Instance.Paused = false;
			StartCoroutine(DisableAnimatorPause()); // fix for movement after unpausing

			if (Singleton<GUIManager>.Instance != null && pauseMethod == PauseMethods.PauseMenu)
			{
				Singleton<GUIManager>.Instance.SetMap(false);
				SetActiveInventoryInputManager(true);

				if (_pauseMenuOpen)
				{
					OnResume?.Invoke();
				}
				else if (_selectMenuOpen)
				{
					OnCloseMenu?.Invoke();
				}

				_pauseMenuOpen = false;
				_selectMenuOpen = false;
			}

			if (_inventoryOpen)
			{
				_inventoryOpen = false;
			}
		}

		IEnumerator DisableAnimatorPause()
		{
			// Waits four frames before clearing the animator's Pause flag; if the king animator is
			// gone by then, nothing is changed.
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			
			if (KingVariables._kingAnimator != null) {
				KingVariables._kingAnimator.SetBool("Pause", false);
			}
		}

		public virtual void ResetAllSaves()
        {
		}
		
		public virtual bool CheckIfControllerForced()
		{
			return (forceKeyboard == true
			        || forcePlaystation == true
			        || forceXbox == true
			        || forceSwitch == true);
		}

		public virtual void StorePointsOfEntry(string levelName, int entryIndex, Character.FacingDirections facingDirection)
		{
			// Keeps one entry per level name: an existing entry is updated in place and returns
			// early, otherwise a new one is added.
			if (PointsOfEntry.Count > 0)
			{
				foreach (PointsOfEntryStorage point in PointsOfEntry)
				{
					if (point.LevelName == levelName)
					{
						point.PointOfEntryIndex = entryIndex;
						point.FacingDirection = facingDirection;
						return;
					}
				}
			}

			PointsOfEntry.Add(new PointsOfEntryStorage(levelName, entryIndex, facingDirection));
		}

		public virtual PointsOfEntryStorage GetPointsOfEntry(string levelName)
		{
			if (PointsOfEntry.Count > 0)
			{
				foreach (PointsOfEntryStorage point in PointsOfEntry)
				{
					if (point.LevelName == levelName)
					{
						return point;
					}
				}
			}

			// Returns null when no entry exists for the level.
			return null;
		}

		public virtual void ClearPointOfEntry(string levelName)
		{
			if (PointsOfEntry.Count > 0)
			{
				PointsOfEntry.RemoveAll(point => point.LevelName == levelName);
			}
		}

		public virtual void ClearAllPointsOfEntry()
		{
			PointsOfEntry.Clear();
		}

		public virtual void StoreSelectedCharacter(Character selectedCharacter)
		{
			StoredCharacter = selectedCharacter;
		}

		public virtual void ClearSelectedCharacter()
		{
			StoredCharacter = null;
		}

		public virtual void OnMMEvent(MMGameEvent gameEvent)
		{
			switch (gameEvent.EventName)
			{
				// Opening and closing the inventory both call the Pause toggle with NoPauseMenu,
				// so each call flips the current pause state.
				case "inventoryOpens":
					Pause(PauseMethods.NoPauseMenu);
					break;
				case "inventoryCloses":
					Pause(PauseMethods.NoPauseMenu);
					break;
			}
		}

		/// <summary>
		/// Describes what happens when an Corgi Engine event gets caught
		/// </summary>
		/// <param name="engineEvent">The event caught by the GUI Manager.</param>
		public virtual void OnMMEvent(CorgiEngineEvent engineEvent)
		{
			switch (engineEvent.EventType)
			{
				case CorgiEngineEventTypes.Pause:
					Pause(PauseMethods.PauseMenu);
					break;
				case CorgiEngineEventTypes.Map:
					Map(PauseMethods.PauseMenu);
					break;
				case CorgiEngineEventTypes.UnPause:
					UnPause(PauseMethods.PauseMenu);
					break;
				case CorgiEngineEventTypes.UnMap:
					UnMap(PauseMethods.PauseMenu);
					break;
			}
		}

		/// <summary>
		/// Describes what happens when an Corgi Engine Points event gets caught
		/// </summary>
		/// <param name="pointEvent">The Corgi Engine Point event that was caught.</param>
		public virtual void OnMMEvent(CorgiEnginePointsEvent pointEvent)
		{
			switch(pointEvent.PointsMethod)
			{
				case PointsMethods.Add:
					AddPoints(pointEvent.Points);
					break;
				case PointsMethods.Set:
					SetPoints(pointEvent.Points);
					break;
			}
		}

		/// <summary>
		/// OnEnable, we start listening for MMGameEvents. You may want to extend that to listen to other types of events.
		/// </summary>
		protected virtual void OnEnable()
		{
			// Subscribes to all three event types handled by the OnMMEvent overloads; OnDisable
			// and OnDestroy unsubscribe the same three.
			this.MMEventStartListening<MMGameEvent>();
			this.MMEventStartListening<CorgiEngineEvent>();
			this.MMEventStartListening<CorgiEnginePointsEvent>();
			Cursor.visible = true;
		}

		/// <summary>
		/// OnDisable, we stop listening for MMGameEvents. You may want to extend that to stop listening to other types of events.
		/// </summary>
		protected virtual void OnDisable()
		{
			this.MMEventStopListening<MMGameEvent>();
			this.MMEventStopListening<CorgiEngineEvent>();
			this.MMEventStopListening<CorgiEnginePointsEvent>();
		}
        
		/// <summary>
		/// OnDestroy, we stop listening for MMGameEvents. You may want to extend that to stop listening to other types of events.
		/// </summary>
		protected virtual void OnDestroy()
		{
			this.MMEventStopListening<MMGameEvent>();
			this.MMEventStopListening<CorgiEngineEvent>();
			this.MMEventStopListening<CorgiEnginePointsEvent>();
		}

		public IEnumerator ActivateGameLogo()
		{
			saveLogo.SetActive(true);
			// Uses scaled time, so the logo stays up for longer than four real seconds while the
			// game is paused.
			yield return new WaitForSeconds(4f);
			saveLogo.SetActive(false);
		}
	}
}
