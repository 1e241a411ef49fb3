/*
 * Keeps the save state (which lasts across runs) and the optional run state in static fields, and
 * answers game systems' questions about run progress, chapter and current scene from them.
 * LoadFromFiles fills both at startup. It reads the save state first and the run state only if
 * that succeeded, and it falls back to a fresh save state when the file is absent or loading
 * fails. Every write goes through Save, either at once via ImmediateSave or merged by ScheduleSave
 * into one DOTween delayed call. Each write goes to a temporary file that is read back before the
 * current file is copied to a previous-file slot and replaced. Load failures copy whichever state
 * files exist into a timestamped backup folder before anything is deleted.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;

using CryingSuns.Events;
using CryingSuns.Serialization;

using CryingSuns.Analytics;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;

namespace CryingSuns
{
    /// <summary>
    /// Entry class for GameState.
    /// GameState contains all datas that must be serialized. SaveState for informations on save over run, RunState for everything tied to the current run.
    /// It's the API used to:
    /// - access this data from the game systems
    /// - save the data on disk (synchronously or scheduled after a short delay)
    /// - load the data from disk
    /// </summary>
    public static class GameState
    {
        /// <summary>
        /// Null until LoadFromFiles or NewSaveState runs. Several members below dereference it
        /// without a check, so they require a save state to have been loaded or created first.
        /// </summary>
        static SaveState currentSaveState = null;
        /// <summary>
        /// Null whenever no run is in progress. Save deletes the run-state file when it finds this
        /// null, so clearing it and then saving erases the run on disk.
        /// </summary>
        static RunState currentRunState = null;

        public static bool shouldSkipMainMenu = false;
        public static RunState.GameOverType gameOverType = RunState.GameOverType.returnToMenu;


        public static bool WarnForLostSave { get { return true; } }


        /// <summary>
        /// Raised by SetCurrentScene with the previous scene first and the new scene second, only
        /// when the scene actually changes and notification was requested.
        /// </summary>
        public static event UnityAction<SceneName, SceneName> OnMainSceneChanged;
        public static SceneName MainScene { get; private set; }
        public static SceneName PreviousMainScene { get; private set; }
        public static bool IsInFight { get { return MainScene == SceneName.Fight; } }


        /// <summary> Save that runs over multiple run. Contains Achievement notably. </summary>
        public static SaveState CurrentSaveState { get { return currentSaveState; } }
        /// <summary> Current run state. May be null. </summary>
        public static RunState CurrentRunState { get { return currentRunState; } }
        /// <summary> PlayerState in the RunState. May be null. </summary>
        public static PlayerState PlayerState {
            get
            {
                // Returns null rather than throwing when no run exists.
                if (CurrentRunState != null)
                {
                    return CurrentRunState.PlayerState;
                }

                return null;
            }
        }
        /// <summary>
        /// Prefers the run's chapter, falls back to the save state's, and yields 1 when neither
        /// exists, for example before anything is loaded.
        /// </summary>
        public static int CurrentChapterNumber
        {
            get
            {
                int _chapter = 1;

                if (CurrentRunState != null)
                {
                    _chapter = CurrentRunState.ChapterNumber;
                }
                else if (CurrentSaveState != null)
                {
                    _chapter = CurrentSaveState.ChapterNumber;
                }

                return _chapter;
            }
        }

        /// <summary> Save the next chapter into the current saveState </summary>
        public static void NextChapter()
        {
            // Caps the chapter at the play mode's last chapter: with a last chapter of 5, calling
            // this at chapter 5 leaves it at 5. Only memory changes; a save call is needed to
            // persist it, and a loaded save state is required.
            if (CurrentSaveState.ChapterNumber < GameConfig.Configuration.LastChapterNumberForThisPlayMode)
                CurrentSaveState.ChapterNumber++;
        }

        /// <summary> set the current chapter number in the saveState </summary>
        public static void SetChapter(int _chapter)
        {
            // Unlike NextChapter, no upper bound is applied here.
            CurrentSaveState.ChapterNumber = _chapter;
        }

        public static string LastSelectedBattleship { get; set; }







        /// <summary> Is there a run at all? </summary>
        public static bool HasCurrentRunState { get { return currentRunState != null; } }

        /// <summary> Did we win the game at least once, unlocking the possibility to use some additional options </summary>
        public static bool HasFinishedGameOnce
        {
            get
            {
                // True as soon as any one of the three ending achievements is unlocked; requires a
                // loaded save state.
                return CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_story_ending_earth")
                    || CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_story_ending_emperor")
                    || CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_story_ending_rebecca");
            }
        }

        /// <summary> Does the RunState contain a PlayerState </summary>
        public static bool HasPlayerState { get { return HasCurrentRunState && currentRunState.PlayerState != null; } }

        /// <summary> Does the PlayerState in the RunState have a battleship </summary>
        public static bool HasBattleship { get { return HasPlayerState && currentRunState.PlayerState.Battleship != null; } }

        /// <summary> Does the RunState have a generated graph </summary>
        public static bool HasGraphGenerated { get { return HasCurrentRunState && currentRunState.CurrentSectorNavigationModel != null; } }

        /// <summary> End of the run: we are on the last system, on the last sector, on the last chapter </summary>
        public static bool IsEndGame
        {
            get
            {
                // All five conditions must hold at once. The player-state check comes first, so
                // the later PlayerState dereferences are skipped when there is no run or player.
                return HasPlayerState
                    && CurrentRunState.SectorNumber >= GameConfig.Configuration.LastSectorNumberForThisPlayMode
                    && CurrentChapterNumber >= GameConfig.Configuration.LastChapterNumberForThisPlayMode
                    && PlayerState.CurrentSystem.Type == Navigation.SystemType.Exit
                    && PlayerState.CurrentPOI.eventWasDone;
            }
        }

        /// <summary> true if it's the end of a chapter </summary>
        public static bool IsEndOfChapter
        {
            get
            {
                // Compares against the maximum sector count over all play modes rather than the
                // current mode's last sector. It does no null checks, so it needs a run state
                // whose player state is set.
                return CurrentRunState.SectorNumber >= GameConfig.Configuration.MaxSectorNumberForAllPlayMode
                    && PlayerState.CurrentSystem.Type == Navigation.SystemType.Exit;
            }
        }



        /// <summary>
        /// Replaces any save state in memory with a freshly initialized one and loads its story
        /// configuration; nothing reaches disk until a save runs.
        /// </summary>
        public static void NewSaveState()
        {
            currentSaveState = new SaveState();
            currentSaveState.Initialize();
            currentSaveState.StoryProgression.LoadConfiguration();
        }

        /// <summary>
        /// After this, members that read CurrentSaveState throw until a new save state is created
        /// or loaded.
        /// </summary>
        public static void CleanSaveState()
        {
            currentSaveState = null;
        }

        public static void PrepareRun()
        {
            NameGenerator.ResetNamesGeneration();
        }

        /// <summary>
        /// The seed, including the default -1, is passed unchanged to CreateNewRun. With _withGraph
        /// false, Initialize is skipped on the new run.
        /// </summary>
        public static void StartNewRun(int _seed= -1, bool _withGraph=true)
        {
            if (!GameConfig.isRunningNUnitTests) Debug.Log("StartNewRun " + _seed);

            // Clearing the run before an immediate save makes Save write the save state and delete
            // any run-state file on disk, so the old run cannot be reloaded even if creating the
            // new one fails.
            currentRunState = null;
            ImmediateSave();

            // The new run is created by the save state, which must already exist.
            currentRunState = CurrentSaveState.CreateNewRun(_seed);

            PrepareRun();

            if (_withGraph)
            {
                currentRunState.Initialize();
            }
          
            AnalyticsHelper.Runstart();
        }
        

        /// <summary> Ended the run </summary>
        public static void EndRun(RunState.GameOverType _gameOverType)
        {
            AnalyticsHelper.RunGameOver(_gameOverType);

            //Reset the event end action. Should be already done at the end of its execution.
            //Added to fix bug of destination node machting.
            CurrentSaveState.StoryProgression.ResetEndEventAction();

            // On a defeat where a battleship exists, the battleship's initialSpecialOfficerId is
            // passed to ForceSpecialOfficerGrowth with -1.
            if(_gameOverType == RunState.GameOverType.defeat &&  HasBattleship)
            {
                CurrentSaveState.ForceSpecialOfficerGrowth(PlayerState.Battleship.initialSpecialOfficerId, -1);
            }

            // Returning to the menu keeps the run in memory and on disk so it can be resumed.
            // Every other outcome clears it and saves immediately, which deletes the run-state
            // file.
            if (_gameOverType != RunState.GameOverType.returnToMenu)
            {
                currentRunState = null;
                ImmediateSave();
            }
        }

        /// <summary>
        /// A call with the current scene does nothing at all, so PreviousMainScene only changes on
        /// a real change. Passing _notify false updates both properties without raising the event.
        /// </summary>
        public static void SetCurrentScene(SceneName _newScene, bool _notify = true)
        {
            if (MainScene != _newScene)
            {
                PreviousMainScene = MainScene;
                MainScene = _newScene;

                if (_notify && OnMainSceneChanged != null)
                {
                    OnMainSceneChanged(PreviousMainScene, _newScene);
                }
            }
        }

        public static bool IsInScene(SceneName _sceneName)
        {
            return MainScene == _sceneName;
        }

        #region Clusterizing ?

        /// <summary>
        /// File names inside the save directory; the path getters add the build-dependent suffix
        /// after them.
        /// </summary>
        public const string SAVESTATE_FILENAME = "saved_data";
        public const string RUNSTATE_FILENAME = "runstate_data";
        
        /// <summary>
        /// Delay in seconds for ScheduleSave's delayed call, also used as the threshold in
        /// ImmediateSave's assertion.
        /// </summary>
        private const float SAVE_DELAY = 0.5f;
        
        private const string UNOBFUSCATED_SUFFIX = "_unobfuscated";
        private const string TEMP_SUFFIX = "_tmp";
        private const string PREVIOUS_SAVE_SUFFIX = "_previous";
        /// <summary>
        /// Default number of most recent backup folders that GetBackupedStates reads files from.
        /// </summary>
        private const int MAX_BACKUPED_FILES = 4;

        /// <summary>
        /// Non-null only while a delayed save is pending. ScheduleSave checks it so calls do not
        /// stack, and Save resets it.
        /// </summary>
        private static DG.Tweening.Tween delayedSaveTween = null;
        private static DateTime lastImmediateSave = DateTime.MinValue;

        /// <summary>
        /// Debug builds read and write plain text under suffixed paths, while other builds use
        /// Base64 under the plain paths, so the two kinds of build never read each other's files.
        /// </summary>
        static bool UseUnobfuscatedSave
        {
            get { return Debug.isDebugBuild; }
        }

        /// <summary>
        /// Raised with the exception (null when loading failed without throwing), the failing step,
        /// a message and any logged deserialization errors.
        /// </summary>
        public static event UnityAction<Exception, SerializationErrorKind, string, List<SerializationErrorEntry>> OnSerializationError;

        /// <summary> Get the main directory for the saves. </summary>
        public static string GetMainSaveDirectory(string _additionalPath = null)
        {
            // Result is persistentDataPath/saves/save0, plus _additionalPath when it is non-empty,
            // for example a backup_ folder name.
            string saveDirectory = Path.Combine(Application.persistentDataPath, "saves");
            saveDirectory = Path.Combine(saveDirectory, "save0");
            if (!String.IsNullOrEmpty(_additionalPath))
                saveDirectory = Path.Combine(saveDirectory, _additionalPath);
            return saveDirectory;
        }

        public static string GetSaveStatePath(string _additionalPath = null)
        {
            string path = Path.Combine(GetMainSaveDirectory(_additionalPath), SAVESTATE_FILENAME);
            // TEMP_SUFFIX and PREVIOUS_SAVE_SUFFIX are appended after this suffix, so temporary
            // and previous files follow the same build-dependent naming.
            if (UseUnobfuscatedSave)
                path += UNOBFUSCATED_SUFFIX;
            return path;
        }
        public static string SaveStateTmpPath { get { return GetSaveStatePath() + TEMP_SUFFIX; } }
        public static bool SaveStateFileExists { get { return File.Exists(GetSaveStatePath()); } }

        public static string PreviousSaveStatePath { get { return GetSaveStatePath() + PREVIOUS_SAVE_SUFFIX; } }
        public static bool PreviousSaveStateFileExists { get { return File.Exists(PreviousSaveStatePath); } }

        public static string GetRunStatePath(string _additionalPath = null)
        {
            string path = Path.Combine(GetMainSaveDirectory(_additionalPath), RUNSTATE_FILENAME);
            if (UseUnobfuscatedSave)
                path += UNOBFUSCATED_SUFFIX;
            return path;
        }
        public static string RunStateTmpPath { get { return GetRunStatePath() + TEMP_SUFFIX; } }
        public static bool RunStateFileExists { get { return File.Exists(GetRunStatePath()); } }
        
        public static string PreviousRunStatePath { get { return GetRunStatePath() + PREVIOUS_SAVE_SUFFIX; } }
        public static bool PreviousRunStateFileExists { get { return File.Exists(PreviousRunStatePath); } }

        /// <summary>
        /// Returns the decoded text of the current save-state file, or an empty string if reading
        /// or decoding throws, for example when the file is missing.
        /// </summary>
        public static string GetUnobfuscatedSaveState()
        {
            try { return LoadFromDisk(GetSaveStatePath()); }
            catch { return ""; }
        }
        public static string GetUnobfuscatedRunState()
        {
            try { return LoadFromDisk(GetRunStatePath()); }
            catch { return ""; }
        }

        /// <summary>
        /// Inverse of SaveOnDisk. Outside debug builds the file holds Base64 text that is decoded
        /// back to UTF-8; text that is not valid Base64 throws FormatException, which the load
        /// paths catch.
        /// </summary>
        public static string LoadFromDisk(string _path)
        {
            string loadedData = File.ReadAllText(_path, System.Text.Encoding.UTF8);
            if (!UseUnobfuscatedSave)
            {
                byte[] byteData = Convert.FromBase64String(loadedData);
                loadedData = System.Text.Encoding.UTF8.GetString(byteData);
            }
            return loadedData;
        }

        /// <summary>
        /// Outside debug builds, the UTF-8 bytes are Base64-encoded before writing. The file is
        /// created or truncated with a 4096-byte buffer and WriteThrough, so writes pass through
        /// the system cache to the disk.
        /// </summary>
        public static void SaveOnDisk(string _path, string _saveData)
        {
            string saveData = _saveData;
            if (!UseUnobfuscatedSave)
            {
                saveData = System.Convert.ToBase64String(System.Text.UTF8Encoding.UTF8.GetBytes(saveData));
            }

            byte[] byteData = System.Text.Encoding.UTF8.GetBytes(saveData);
            using (FileStream stream = File.Create(_path, 1 << 12, FileOptions.WriteThrough))
            {
                stream.Write(byteData, 0, byteData.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Returns true on failure. A missing file, or confined mode, is not an error; a fresh save
        /// state is created instead. The deserialized data is handed back even when incomplete, so
        /// the caller can report its logged errors and back it up.
        /// </summary>
        static bool LoadSaveStateFromFiles(out SerializableSaveState _saveStateData)
        {
            bool hasError = false;

            _saveStateData = null;
            //loading from file
            string savePath = GetSaveStatePath();
            if (File.Exists(savePath) && !RootScene.GameInConfinedMode)
            {
                _saveStateData = TryLoadingSaveState(savePath);
                // Only data marked Complete becomes a save state; null or partial data leaves
                // currentSaveState null.
                if (_saveStateData != null && _saveStateData.Condition == SerializableStateCondition.Complete)
                {
                    currentSaveState = SaveState.CreateFromData(_saveStateData);
                }
                else
                {
                    hasError = true;
                }
            }
            else
            {
                NewSaveState();
            }
            return hasError;
        }

        /// <summary>
        /// Same contract as LoadSaveStateFromFiles, except that a missing file simply leaves no run
        /// in progress and nothing is created.
        /// </summary>
        static bool LoadRunStateFromFiles(out SerializableRunState _runStateData)
        {
            bool hasError = false;

            _runStateData = null;

            // A non-empty configured debug path replaces this for loading only; saves still go to
            // GetRunStatePath.
            string runstatePath = GetRunStatePath();
            //
            // Debug use!
            //
            if (!String.IsNullOrEmpty(GameConfig.Configuration.DebugRunStatePath))
                runstatePath = GameConfig.Configuration.DebugRunStatePath;

            if (File.Exists(runstatePath))
            {
                _runStateData = TryLoadingRunState(runstatePath);
                if (_runStateData != null && _runStateData.Condition == SerializableStateCondition.Complete)
                {
                    currentRunState = RunState.CreateFromData(_runStateData);
                }
                else
                {
                    hasError = true;
                }
            }
            return hasError;
        }

        /// <summary> Load and load everything. This is all that is called at startup </summary>
        public static bool LoadFromFiles()
        {
            // Returns true if anything failed. Both states are reset first, so a failed load never
            // leaves stale data from an earlier load.
            bool hasError = false;
            Exception ex = null;

            currentSaveState = null;
            currentRunState = null;
            SerializableRunState loadedRunState = null;
            SerializableSaveState loadedSaveState = null;

            SerializationErrorKind errorKind = SerializationErrorKind.None;
            List<SerializationErrorEntry> flushedErrors = null;

            try
            {
                // The run state is attempted only when the save state loaded without error.
                hasError = LoadSaveStateFromFiles(out loadedSaveState);
                if (hasError)
                {
                    errorKind = SerializationErrorKind.LoadSaveStateError;
                    flushedErrors = loadedSaveState != null ? loadedSaveState.LoggedErrors : null;

                }
            }
            catch (Exception e)
            {
                hasError = true;
                UnityEngine.Debug.LogException(e);
                // Assert.IsTrue(false) reports an assertion failure where assertions are enabled.
                // The exception is recorded either way so the error event receives it.
                UnityEngine.Assertions.Assert.IsTrue(false, "Error during save loading ");
                errorKind = SerializationErrorKind.LoadSaveStateError;
                ex = e;
            }

            if (!hasError)
            {
                try
                {
                    hasError = LoadRunStateFromFiles(out loadedRunState);
                    if (hasError)
                    {
                        errorKind = SerializationErrorKind.LoadRunStateError;
                        flushedErrors = loadedRunState != null ? loadedRunState.LoggedErrors : null;
                    }
                }
                catch (Exception e)
                {
                    hasError = true;
                    UnityEngine.Debug.LogException(e);
                    UnityEngine.Assertions.Assert.IsTrue(false, "Error during save loading ");
                    errorKind = SerializationErrorKind.LoadRunStateError;
                    ex = e;
                }
            }            

            if (hasError)
            {
                // When the first logged error is IncompatibleLaterVersion, no backup or deletion
                // happens, so those files stay untouched.
                if (flushedErrors != null && flushedErrors.Count > 0 && flushedErrors[0].errorType == SerializationErrorType.IncompatibleLaterVersion)
                {

                }
                else
                {

                    // The run-state file is deleted only when it was the save state that failed to
                    // load.
                    bool deleteRunState = errorKind == SerializationErrorKind.LoadSaveStateError;
                    bool deleteSaveState = errorKind == SerializationErrorKind.LoadSaveStateError && errorKind == SerializationErrorKind.LoadRunStateError;

                    CleanAfterError(deleteRunState, deleteSaveState, loadedSaveState, loadedRunState);
                }

                // Guarantees a save state after any failure, since the lines below and many
                // callers dereference it.
                if (currentSaveState == null)
                {
                    NewSaveState();
                }

                if (OnSerializationError != null)
                {
                    OnSerializationError(ex, errorKind, "Error during save loading", flushedErrors);
                }
            }

            // Runs on every path, including after errors, against whichever save state is now
            // current.
            CurrentSaveState.AchievementsModel.RefreshAchievements();
            FixMissingAchievements();
            return hasError;
        }

        /// <summary>
        /// Grants the okonkwo achievement to saves that should already hold it: it is not yet
        /// unlocked, and either the chapter is beyond 5 or okonkwo_event is in progress or ended.
        /// Nothing is granted if the id is not defined.
        /// </summary>
        static void FixMissingAchievements()
        {
            var achievementId = "achievement_story_meet_okonkwo";
            bool isExistAchievementInDB = GameConfig.ProdDefinitions.Achievements.IdExists(achievementId);
            Assert.IsTrue(isExistAchievementInDB, $"Trying to fix Achievement {achievementId} but it does not exists in the db");

            var hasShouldBeAchieved = !CurrentSaveState.AchievementsModel.AchievementIds.Contains(achievementId) &&
                (CurrentSaveState.ChapterNumber > 5 ||
                    currentSaveState.StoryProgression.IstoryEventInState("okonkwo_event", StoryProgression.StoryEventInProgressState.InProgress) ||
                    currentSaveState.StoryProgression.IstoryEventInState("okonkwo_event", StoryProgression.StoryEventInProgressState.Ended));

            if (isExistAchievementInDB && hasShouldBeAchieved)
            {
                CurrentSaveState.AchievementsModel.Achieve(achievementId);
            }
        }

        /// <summary>
        /// Moves the previous save-state file over the current one, consuming the previous copy;
        /// does nothing if there is none.
        /// </summary>
        public static void UsePreviousSaveState()
        {
            string savePath = GetSaveStatePath();
            if (PreviousSaveStateFileExists)
            {
                if (File.Exists(savePath)) File.Delete(savePath);
                File.Move(PreviousSaveStatePath, savePath);
            }
        }
        /// <summary>
        /// Same as UsePreviousSaveState for the run state. Returns whether a previous file existed
        /// and was moved into place.
        /// </summary>
        public static bool UsePreviousRunState()
        {
            string runstatePath = GetRunStatePath();
            if (PreviousRunStateFileExists)
            {
                if (File.Exists(runstatePath)) File.Delete(runstatePath);
                File.Move(PreviousRunStatePath, runstatePath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save treats a non-null result as proof that the file it just wrote can be read back.
        /// </summary>
        static SerializableSaveState TryLoadingSaveState(string _path)
        {
            return SerializableSaveState.DeserializeFromJson(LoadFromDisk(_path));
        }

        public static SerializableRunState TryLoadingRunState(string _path)
        {
            return SerializableRunState.DeserializeFromJson(LoadFromDisk(_path));
        }

        /// <summary>
        /// Copies whichever of the four state files exist into saves/save0/backup_ plus a UTC
        /// timestamp, then writes the loaded data's logged errors there. The timestamp has
        /// one-second resolution, so two backups in the same second share a folder and later copies
        /// overwrite earlier ones. Failures are logged and swallowed.
        /// </summary>
        static void BackupSaveAndFlushLoadErrors(SerializableSaveState _loadedSaveStateData, SerializableRunState _loadedRunStateData)
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                // This format sorts lexicographically in time order, which GetBackupedStates
                // relies on.
                string timeSuffix = now.ToString("yyyy-MM-ddTHHmmss");
                string backupPath = string.Format("backup_{0}", timeSuffix);
                string saveDirectory = GetMainSaveDirectory(backupPath);
                Directory.CreateDirectory(saveDirectory);

                string savePath = GetSaveStatePath();
                if (File.Exists(savePath))
                {
                    string saveInBackupPath = GetSaveStatePath(backupPath);
                    File.Copy(savePath, saveInBackupPath, true);
                }

                if (PreviousSaveStateFileExists)
                {
                    string previousSaveInBackupPath = GetSaveStatePath(backupPath) + PREVIOUS_SAVE_SUFFIX;
                    File.Copy(PreviousSaveStatePath, previousSaveInBackupPath, true);
                }

                string runstatePath = GetRunStatePath();
                if (File.Exists(runstatePath))
                {
                    string runstateInBackupPath = GetRunStatePath(backupPath);
                    File.Copy(runstatePath, runstateInBackupPath, true);
                }

                if (PreviousRunStateFileExists)
                {
                    string previousRunstateInBackupPath = GetRunStatePath(backupPath) + PREVIOUS_SAVE_SUFFIX;
                    File.Copy(PreviousRunStatePath, previousRunstateInBackupPath, true);
                }

                if (_loadedSaveStateData != null)
                {
                    _loadedSaveStateData.FlushErrors(saveDirectory);
                }

                if (_loadedRunStateData != null)
                {
                    _loadedRunStateData.FlushErrors(saveDirectory);

                }
            }
            catch(Exception e)
            {
                string message = "Error during save backup";
                Assert.IsTrue(false, message);
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Returns file paths, not folders, taken from the newest _max backup folders.
        /// </summary>
        public static string[] GetBackupedStates(int _max = MAX_BACKUPED_FILES)
        {
            string[] backupFiles = null;

            string searchPattern = "backup_*";
            backupFiles = Directory.GetDirectories(GetMainSaveDirectory(), searchPattern);

            List<string> filesInBackup = new List<string>();
            if (backupFiles != null)
            {
                StringComparer comparer = StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, true);

                // sor on time
                Array.Sort(backupFiles, comparer);

                // keep most recent ones
                int index = 0;
                // Keeps the last _max entries: with 6 folders and _max 4, index is 2 and folders 2
                // to 5 are read; with _max 0 none are.
                if (backupFiles.Length > _max)
                    index = backupFiles.Length - _max;

                for (int i = index; i < backupFiles.Length; ++i)
                {
                    string[] fileInDir = Directory.GetFiles(backupFiles[i]);
                    filesInBackup.AddRange(fileInDir);
                }
            }

            return filesInBackup.ToArray();
        }

        /// <summary> Plan a save operation </summary>
        public static void ScheduleSave()
        {
            // In confined mode nothing is scheduled, so no save happens.
            if (RootScene.GameInConfinedMode) return;

            // Calls made while a save is pending are merged into it, so several calls within half
            // a second produce one write. The third argument makes the delay ignore
            // Time.timeScale, so a zero time scale does not hold the save back.
            if (delayedSaveTween == null)
            {
                delayedSaveTween = DOVirtual.DelayedCall(SAVE_DELAY, Save, true);
            }
        }

        public static void ImmediateSave()
        {
            Assert.IsTrue((DateTime.Now - lastImmediateSave).TotalSeconds > SAVE_DELAY, string.Format("Time span between two immediate saves must be greater than {0} seconds.", SAVE_DELAY));

            // Cancels any pending delayed save because this write covers it, and clears the handle
            // so a later ScheduleSave starts a new delay.
            if (delayedSaveTween != null)
            {
                delayedSaveTween.Kill();
                delayedSaveTween = null;
            }

            Save();
        }

        static void Save()
        {
            if (RootScene.GameInConfinedMode) return;
            // Cleared first so a ScheduleSave made after this point schedules a fresh save.
            delayedSaveTween = null;

            bool hasError = false;

            // 1. Save SaveState
            try
            {
                string directory = GetMainSaveDirectory();
                string savePath = GetSaveStatePath();

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Needs a save state in memory; a null one throws here and is reported as a
                // save-state error.
                var saveStateData = currentSaveState.ToSerialisableData();

                // Data goes to a temporary file and is read back before the real save is touched,
                // so a failed write leaves the current file intact.
                SaveOnDisk(SaveStateTmpPath, saveStateData.ToJson());

                // check if save is correct, if OK, finalise save process
                if (TryLoadingSaveState(SaveStateTmpPath) != null)
                {
                    // The current file is copied to the previous slot before being overwritten, so
                    // that slot holds the last state that passed the check. If the read-back gives
                    // null, the temporary file stays and the current save is unchanged.
                    if (File.Exists(savePath)) File.Copy(savePath, PreviousSaveStatePath, true);
                    File.Copy(SaveStateTmpPath, savePath, true); //overwrite current save with tmp
                    File.Delete(SaveStateTmpPath);
                }
            }
            catch (Exception e)
            {
                string message = "SaveSaveStateError";
                Assert.IsTrue(false, message);
                UnityEngine.Debug.LogException(e);
                hasError = true;
                if (OnSerializationError != null)
                {
                    OnSerializationError(e, SerializationErrorKind.SaveSaveStateError, message, null);
                }
            }

            // The run state is written only when the save state was written without an exception.
            if (!hasError)
            {
                try
                {
                    string runstatePath = GetRunStatePath();
                    // With no run in progress, the run-state file is removed; this is how ending
                    // or restarting a run takes effect on disk.
                    if (currentRunState == null)
                    {
                        if (File.Exists(runstatePath))
                        {
                            Debug.LogWarning("No run state, deleting run state file.");
                            File.Delete(runstatePath);
                        }
                    }
                    else
                    {
                        SerializableRunState runstateData = currentRunState.ToSerializableData();
                        SaveOnDisk(RunStateTmpPath, runstateData.ToJson());

                        // check if save is correct, if OK, finalise save process
                        if (TryLoadingRunState(RunStateTmpPath) != null)
                        {
                            if (File.Exists(runstatePath)) File.Copy(runstatePath, PreviousRunStatePath, true);
                            File.Copy(RunStateTmpPath, runstatePath, true); //overwrite current runstate with tmp

                            File.Delete(RunStateTmpPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    string message = "SaveRunStateError";
                    Assert.IsTrue(false, message);
                    UnityEngine.Debug.LogException(e);
                    hasError = true;
                    if (OnSerializationError != null)
                    {
                        OnSerializationError(e, SerializationErrorKind.SaveRunStateError, message, null);
                    }
                }
            }
        }

        /// <summary>
        /// Backs up first, so the files are copied before either is deleted; File.Delete does not
        /// throw for a missing file.
        /// </summary>
        public static void CleanAfterError(bool _deleteRunState, bool _deleteSaveState,
                SerializableSaveState _loadedSaveState = null, SerializableRunState _loadedRunState = null)
        {
            BackupSaveAndFlushLoadErrors(_loadedSaveState, _loadedRunState);

            if (_deleteSaveState) File.Delete(GetSaveStatePath());
            if (_deleteRunState) File.Delete(GetRunStatePath());
        }

        /// <summary>
        /// Removes the whole save0 folder, backups included. It then creates a fresh save state in
        /// memory only, which is written on the next save.
        /// </summary>
        public static void DeleteSave()
        {
            try
            {
                PlayerPrefsTools.Save();

                string saveDirectory = GetMainSaveDirectory();
                if (Directory.Exists(saveDirectory))
                {
                    Directory.Delete(saveDirectory, true);
                }

                NewSaveState();
            }
            catch (Exception e)
            {
                string message = "Error during save deletion";
                Assert.IsTrue(false, message);
                Debug.LogException(e);

                if (OnSerializationError != null)
                {
                    OnSerializationError(e, SerializationErrorKind.DeleteSaveError, message, null);
                }
            }
        }
        #endregion
    }
}
