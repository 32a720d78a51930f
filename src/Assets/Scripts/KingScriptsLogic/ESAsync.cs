/*
 * Keeps twelve save-slot files plus one global file as ES3File objects in memory and flushes them
 * to disk on demand. Initialize must run first: it opens every file and keeps a backup copy of
 * each one that loads, or restores that backup and raises the game manager's corruptSave flag when
 * a file fails to open. Writes through Save, SlotSave and SaveGlobal only change the in-memory
 * ES3File, guarded by _syncLock, until a sync. SaveGame starts a coroutine on the GameManager that
 * syncs the current slot and the global file, then writes the slot thumbnail and fog-of-war mask
 * as PNGs. The _saving and _forceSaving flags decide whether a new save may start while one is
 * running.
 */
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using ES3Internal;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class ESAsync
{
    #region Variables

    /// <summary>
    /// -1 means no slot chosen yet; KeyExists, Save and Load then return false, do nothing or
    /// return the default instead of touching a file.
    /// </summary>
    private static int _currentSaveSlot = -1;
    public static int CurrentSlot => _currentSaveSlot;
    /// <summary>
    /// Indexed by slot number, backed by savefile{i}.save, so every slot argument must lie in 0..11
    /// or the array access throws.
    /// </summary>
    private static readonly ES3File[] _saveFiles = new ES3File[12];
    /// <summary>
    /// Set for the whole run of SaveGameCoroutine; SaveGame returns early while it is set unless
    /// _forceSaving is on.
    /// </summary>
    private static bool _saving;
    public static bool Saving => _saving;
    /// <summary>
    /// When set, SaveGame clears _saving so a new save starts anyway, and SaveGameCoroutine syncs
    /// on the main thread instead of a Task; both flags are cleared at the end of a save.
    /// </summary>
    private static bool _forceSaving;
    public static bool ForceSaving { get => _forceSaving; set => _forceSaving = value; }
    private static bool _initialized;
    public static bool Initialized => _initialized;
    private static bool _initializing;
    public static bool Initializing => _initializing;
    private static bool _saveDataInitialized;
    private static float _lastSaveGameTime;
    private static float _lastBackupTime;

    private static Coroutine _saveGameCoroutine;
    private static bool _forceSavingInProgress;
    private static ES3File _globalFile;
    /// <summary>
    /// Shared by main-thread writes and the Task.Run sync, so a Sync never runs while a Save or
    /// DeleteKey is changing the same ES3File.
    /// </summary>
    private static readonly object _syncLock = new object();
    
    #endregion

    #region Initialization/Close

    /// <summary>
    /// Runs once; ResetInitialized clears both flags so a later call reopens every file and resets
    /// the current slot to -1.
    /// </summary>
    public static void Initialize()
    {
        if (_initialized) return;
        if (_initializing) return;
        
        _initializing = true;

        _saving = false;
        _forceSaving = false;

        _currentSaveSlot = -1;

        for (var i = 0; i < _saveFiles.Length; i++)
        {
            try
            {
                // The backup is taken only after the constructor succeeds, so savefile{i}-bck.save
                // always holds a copy that loaded.
                _saveFiles[i] = new ES3File($"{Application.persistentDataPath}/savefile{i}.save", true);
                
                //copiamos el fichero como backup
                try
                {
                    // A failed copy is ignored because the slot itself opened fine.
                    if (File.Exists($"{Application.persistentDataPath}/savefile{i}.save")) 
                        File.Copy($"{Application.persistentDataPath}/savefile{i}.save", $"{Application.persistentDataPath}/savefile{i}-bck.save", true);
                }
                catch
                {
                    // ignored
                }
            }
            catch
            {
                //borramos el fichero si estÃ¡ dando errores
                if (File.Exists($"{Application.persistentDataPath}/savefile{i}.save")) 
                    File.Delete($"{Application.persistentDataPath}/savefile{i}.save");
                
                //cogemos el backup y copiamos sobre el
                try
                {
                    // The broken file was deleted just above; the last backup is copied back, and
                    // if none exists the ES3File below is opened on a missing path.
                    if (File.Exists($"{Application.persistentDataPath}/savefile{i}-bck.save")) 
                        File.Copy($"{Application.persistentDataPath}/savefile{i}-bck.save", $"{Application.persistentDataPath}/savefile{i}.save", true);
                }
                catch
                {
                    // ignored
                }
                
                //iniciamos el progressFile
                _saveFiles[i] = new ES3File($"{Application.persistentDataPath}/savefile{i}.save", true);
                
                //save game corrupto
                PersistentSingleton<GameManager>.Instance.corruptSave = true;
            }
        }

        // Same open, backup and restore sequence as the slot files, applied to globalfile.save.
        try
        {
            _globalFile = new ES3File(Application.persistentDataPath + $"/globalfile.save", true);
            
            //copiamos el fichero como backup
            try
            {
                if (File.Exists(Application.persistentDataPath + $"/globalfile.save"))
                    File.Copy(Application.persistentDataPath + $"/globalfile.save", Application.persistentDataPath + $"/globalfile-bck.save", true);
            }
            catch
            {
                // ignored
            }
        }
        catch
        {
            //borramos el fichero si estÃ¡ dando errores
            if (File.Exists(Application.persistentDataPath + $"/globalfile.save"))
                File.Delete(Application.persistentDataPath + $"/globalfile.save");
                
            //cogemos el backup y copiamos sobre el
            try
            {
                if (File.Exists(Application.persistentDataPath + $"/globalfile-bck.save")) 
                    File.Copy(Application.persistentDataPath + $"/globalfile-bck.save", Application.persistentDataPath + $"/globalfile.save", true);
            }
            catch
            {
                // ignored
            }

            //iniciamos el progressFile
            _globalFile = new ES3File(Application.persistentDataPath + $"/globalfile.save", true);
            
            //global save corrupto
            PersistentSingleton<GameManager>.Instance.corruptSave = true;
        }

        _initializing = false;
        _initialized = true;
    }

    /// <summary>
    /// The slot is set before the three LoadVariables calls, so any of them reading through Load or
    /// KeyExists sees the new slot.
    /// </summary>
    public static void SetCurrentSlot(int currentSlot)
    {
        _currentSaveSlot = currentSlot;
        
        ProgressController.Progress.LoadVariables();
        Scripts.Controller.MobsCollectionControllers.MobsCollectionController.MobsCollection.LoadVariables();
        Scripts.Controller.AchievementControllers.AchievementController.Achievements.LoadVariables();
    }

    public static bool SlotExists(int saveSlot)
    {
        // A slot counts as used only when it holds ActualSceneName; an opened but empty file
        // returns false.
        return _saveFiles[saveSlot] != null && _saveFiles[saveSlot].KeyExists("ActualSceneName");
    }
    
    /// <summary>
    /// As an iterator this body runs only when enumerated, e.g. through StartCoroutine; calling it
    /// alone clears nothing. It clears and syncs to disk in one step.
    /// </summary>
    public static IEnumerator DeleteSlot(int saveSlot)
    {
        lock (_syncLock)
        {
            _saveFiles[saveSlot].Clear();
            _saveFiles[saveSlot].Sync();
        }

        yield break;
    }

    #endregion

    #region Global Save/Load

    public static bool KeyExistsGlobal(string key)
    {
        // Unlike LoadGlobal there is no null check, so this requires Initialize to have run.
        return _globalFile.KeyExists(key);
    }

    public static void SaveGlobal<T>(string key, T value)
    {
        lock (_syncLock)
            _globalFile?.Save(key, value);
    }

    public static T LoadGlobal<T>(string key, T defaultValue = default)
    {
        if (_globalFile != null) return _globalFile.Load(key, defaultValue);

        return defaultValue;
    }

    public static void DeleteGlobal(string key)
    {
        lock (_syncLock)
            _globalFile.DeleteKey(key);
    }

    /// <summary>
    /// Writes the empty global file to disk at once, whereas DeleteGlobal waits for the next sync.
    /// </summary>
    public static void DeleteAllGlobal()
    {
        lock (_syncLock)
        {
            _globalFile.Clear();
            _globalFile.Sync();
        }
    }

    #endregion

    #region Save/Load

    public static bool KeyExistsInSlot(int saveSlot, string key)
    {
        return _saveFiles[saveSlot] != null && _saveFiles[saveSlot].KeyExists(key);
    }

    /// <summary>
    /// Can target any slot, but SaveGame and SyncFiles sync only the current one, so changes to
    /// another slot stay in memory until that slot is synced.
    /// </summary>
    public static void SlotSave<T>(int saveSlot, string key, T value)
    {
        lock (_syncLock)
            _saveFiles[saveSlot].Save(key, value);
    }

    public static T LoadFromSlot<T>(int saveSlot, string key, T defaultValue)
    {
        if (_saveFiles[saveSlot] != null) return _saveFiles[saveSlot].Load(key, defaultValue);

        return defaultValue;
    }

    public static void SlotDelete(int saveSlot, string key)
    {
        lock (_syncLock)
            _saveFiles[saveSlot].DeleteKey(key);
    }

    public static bool KeyExists(string key)
    {
        return _currentSaveSlot >= 0 && _saveFiles[_currentSaveSlot] != null &&
               _saveFiles[_currentSaveSlot].KeyExists(key);
    }

    public static void Save<T>(string key, T value)
    {
        // Silently ignored until SetCurrentSlot has chosen a slot.
        if (_currentSaveSlot < 0 || _saveFiles[_currentSaveSlot] == null) return;

        lock (_syncLock)
            _saveFiles[_currentSaveSlot].Save(key, value);
    }

    public static T Load<T>(string key, T defaultValue = default)
    {
        if (_currentSaveSlot >= 0 && _saveFiles[_currentSaveSlot] != null)
            return _saveFiles[_currentSaveSlot].Load(key, defaultValue);

        return defaultValue;
    }

    public static void DeleteKey(string key)
    {
        // No slot check here: with the slot still at -1 the index throws.
        lock (_syncLock)
            _saveFiles[_currentSaveSlot].DeleteKey(key);
    }

    #endregion

    #region CoroutineSync

    /// <summary>
    /// Saves are hosted on the GameManager instance so they keep running regardless of the caller.
    /// With onlyGlobal the slot file, thumbnail and fog mask are all skipped.
    /// </summary>
    public static void SaveGame(bool onlyGlobal = false)
    {
        if (_forceSaving)
            _saving = false;

        if (_saving)
            return;

        if (onlyGlobal)
        {
            PersistentSingleton<GameManager>.Instance.StartCoroutine(SaveGlobalCoroutine());
            return;
        }

        PersistentSingleton<GameManager>.Instance.StartCoroutine(SaveGameCoroutine());
    }

    public static IEnumerator SaveGameCoroutine()
    {
        // Checks _saving again because the coroutine is public and can be started directly, not
        // only through SaveGame.
        if (!_initialized) yield break;
        
        if (!_saving)
        {
            _saving = true;

            // Runs before the sync, so anything it stores through Save is part of this flush.
            if (_currentSaveSlot >= 0) KingVariables._progressHUD?.SaveProgress();

            //El force saving no llama al task del ESAsync, se llama cuando hay un cambio de escena en el que se quiere guardar si o si
            if (_forceSaving)
            {
                var error = false;

                // The forced path blocks the frame while syncing; on an exception it resets
                // _saving and skips thumbnails and fog, but leaves _forceSaving set, so the next
                // SaveGame still clears _saving.
                try
                {
                    lock (_syncLock)
                    {
                        // The slot file is synced only when a slot is chosen; the global file is
                        // synced every time.
                        if (_currentSaveSlot > -1)
                            _saveFiles[_currentSaveSlot].Sync();

                        _globalFile.Sync();
                    }
                }
                catch (System.Exception)
                {
                    error = true;
                }

                if (error) //el backup es anterior a la carga de ficheros, no hace falta vovler a cargarlo
                {
                    _saving = false;
                    yield break;
                }

                yield return null;
            }
            else
            {
                // The sync runs on a worker thread; the lock makes main-thread writes wait until
                // it finishes.
                var saveTask = Task.Run(() =>
                {
                    //creamos el thread
                    lock (_syncLock)
                    {
                        if (_currentSaveSlot > -1)
                            _saveFiles[_currentSaveSlot].Sync();

                        _globalFile.Sync();
                    }
                });

                yield return new WaitUntil(() => saveTask.IsCompleted || saveTask.IsFaulted || saveTask.IsCanceled);

                // A failed or canceled sync ends the save here with _saving reset; no thumbnail or
                // fog is written.
                if (saveTask.IsCanceled || saveTask.IsFaulted)
                {
                    _saving = false;
                    yield break;
                }

                yield return new WaitForSecondsRealtime(0.5f);
            }

            //guardado de thumbnail
            switch (_currentSaveSlot)
            {
                // Only slots 1 to 5 have a thumbnail texture on the GameManager; slot 0 and slots
                // 6 to 11 skip this step. Each PNG is named after its texture.
                case 1:
                    Debug.Log("Salvando tumbnail 1");
                    var saveThumbnailTask1 = Pngcs.Unity.PNG.WriteAsync(
                        PersistentSingleton<GameManager>.Instance.save1Thumbnail,
                        Application.persistentDataPath + "/" +
                        PersistentSingleton<GameManager>.Instance.save1Thumbnail.name + ".png");
                    yield return new WaitUntil(() =>
                        saveThumbnailTask1.IsCompleted || saveThumbnailTask1.IsFaulted || saveThumbnailTask1.IsCanceled);
                    Debug.Log("Salvado tumbnail 1");
                    break;
                case 2:
                    var saveThumbnailTask2 = Pngcs.Unity.PNG.WriteAsync(
                        PersistentSingleton<GameManager>.Instance.save2Thumbnail,
                        Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save2Thumbnail.name + ".png");
                    yield return new WaitUntil(() =>
                        saveThumbnailTask2.IsCompleted || saveThumbnailTask2.IsFaulted || saveThumbnailTask2.IsCanceled);
                    break;
                case 3:
                    var saveThumbnailTask3 = Pngcs.Unity.PNG.WriteAsync(
                        PersistentSingleton<GameManager>.Instance.save3Thumbnail,
                        Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save3Thumbnail.name + ".png");
                    yield return new WaitUntil(() =>
                        saveThumbnailTask3.IsCompleted || saveThumbnailTask3.IsFaulted || saveThumbnailTask3.IsCanceled);
                    break;
                case 4:
                    var saveThumbnailTask4 = Pngcs.Unity.PNG.WriteAsync(PersistentSingleton<GameManager>.Instance.save4Thumbnail,
                        Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save4Thumbnail.name + ".png");
                    yield return new WaitUntil(() =>
                        saveThumbnailTask4.IsCompleted || saveThumbnailTask4.IsFaulted || saveThumbnailTask4.IsCanceled);
                    break;
                case 5:
                    var saveThumbnailTask5 = Pngcs.Unity.PNG.WriteAsync(PersistentSingleton<GameManager>.Instance.save5Thumbnail,
                        Application.persistentDataPath + "/" + PersistentSingleton<GameManager>.Instance.save5Thumbnail.name + ".png");
                    yield return new WaitUntil(() =>
                        saveThumbnailTask5.IsCompleted || saveThumbnailTask5.IsFaulted || saveThumbnailTask5.IsCanceled);
                    break;
            }

            yield return new WaitForSecondsRealtime(0.1f);

            //guardado de niebla
            if (KingVariables._mapUpdater != null &&
                KingVariables._mapUpdater._actualSceneFogOfWar != null &&
                KingVariables._mapUpdater._actualSceneFogOfWar.MaskTexture != null && !Singleton<LevelManager>.Instance.IsBossRushScene)
            {
                // The mask is copied pixel by pixel into a new Texture2D of the same size and
                // name, and that copy is encoded. Boss rush scenes and scenes without a mask skip
                // this.
                Debug.Log("Salvando niebla");
                var maskTexture = new Texture2D(KingVariables._mapUpdater._actualSceneFogOfWar.MaskTexture.width,
                    KingVariables._mapUpdater._actualSceneFogOfWar.MaskTexture.height)
                {
                    name = KingVariables._mapUpdater._actualSceneFogOfWar.MaskTexture.name
                };
                maskTexture.SetPixels(KingVariables._mapUpdater._actualSceneFogOfWar.MaskTexture.GetPixels());
                maskTexture.Apply();

                var saveFogTask = Pngcs.Unity.PNG.WriteAsync(maskTexture,
                    Application.persistentDataPath + "/" + maskTexture.name + ".png");
                yield return new WaitUntil(() =>
                    saveFogTask.IsCompleted || saveFogTask.IsFaulted || saveFogTask.IsCanceled);
                Debug.Log("Salvado niebla");
            }
            
            // _saving stays set for two more real seconds, so an unforced SaveGame in that window
            // returns at once.
            yield return new WaitForSecondsRealtime(2f);

            _forceSavingInProgress = false;
            _forceSaving = false;
            _saving = false;
        }
    }

    /// <summary>
    /// Checks _saving but never sets it, so a full SaveGame can start while this global-only sync
    /// runs. Failures are only logged; the flags are reset either way.
    /// </summary>
    private static IEnumerator SaveGlobalCoroutine()
    {
        if (_saving || !_initialized) yield break;

        if (_globalFile == null)
        {
            _forceSaving = false;
            _saving = false;
            yield break;
        }

        Debug.Log("Salvando fichero global");

        var saveTask = Task.Run(() =>
        {
            //creamos el thread
            lock (_syncLock)
                _globalFile.Sync();
        });

        yield return new WaitUntil(() => saveTask.IsCompleted || saveTask.IsFaulted || saveTask.IsCanceled);

        if (saveTask.IsFaulted || saveTask.IsCanceled)
        {
            Debug.Log($"Error al guardar el fichero global");
        }
        else
        {
            Debug.Log($"Salvado OK fichero global");
        }

        _forceSavingInProgress = false;
        _forceSaving = false;
        _saving = false;
    }

    /// <summary>
    /// Clears _saving three real seconds after being started, whatever save may still be in
    /// progress.
    /// </summary>
    public static IEnumerator SavingFalse()
    {
        //esperamos 3 segundos en el primer save por si acaso
        yield return new WaitForSecondsRealtime(3);

        _saving = false;
    }

    #endregion


    /// <summary>
    /// Blocks the caller until both files are written and requires a current slot, since index -1
    /// throws.
    /// </summary>
    public static void SyncFiles()
    {
        lock (_syncLock)
        {
            _saveFiles[_currentSaveSlot].Sync();
            _globalFile.Sync();
        }
    }

    public static void ResetInitialized()
    {
        _initialized = false;
        _initializing = false;
    }

    /// <summary>
    /// Object to JsonUtility JSON to UTF-8 bytes; Deserialize reverses both steps.
    /// </summary>
    public static byte[] Serialize(object source)
    {
        var serializedObject = JsonUtility.ToJson(source);
        return System.Text.Encoding.UTF8.GetBytes(serializedObject);
    }
    
    public static T Deserialize<T>(byte[] source)
    {
        var serializedObject = System.Text.Encoding.UTF8.GetString(source);
        return JsonUtility.FromJson<T>(serializedObject);
    }
}
