/*
 * Central game settings: one Configuration object holds start values and caps, per-difficulty
 * chapter tables, the serializable sub-settings for each game area, dialog and font settings, and
 * a block of debug keys. Most debug properties return compile-time production constants, so the
 * preference key strings beside them are not read here. Only a few values change while the game
 * runs: the navigation-teleport, hangar-overflow and invincibility toggles, and the lazily built
 * events translator. Each DifficultyConfigurationsChapter maps chapters 1 to 6 to a
 * DifficultyConfiguration asset. EventsConfiguration decides whether a negative event may occur by
 * comparing run-state counters with limits read through the global GameConfig.Configuration.
 */
using System.Collections.Generic;
using System;

using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Fight;
using CryingSuns.Dialogs;
using CryingSuns.Events;
using TMPro;

namespace CryingSuns
{
    public class Configuration : GenericDefinition {
        /// <summary>
        /// Fixed list of event source text file names. readonly only fixes the array reference, so
        /// code holding the instance can still replace individual elements.
        /// </summary>
        public readonly string[] eventsSourceFiles = new string[] {
            "introduction_en.txt", "events_en.txt",
            "chapter_1_events_en.txt", "chapter_2_events_en.txt", "chapter_3_events_en.txt", "chapter_4_events_en.txt",
            "chapter_5_events_en.txt", "chapter_6_events_en.txt", "temp_text.txt"
        };

        /// <summary>
        /// These bounds are public static and not const, so any code can change them at runtime for
        /// every reader. Nothing in this class clamps a value against them.
        /// </summary>
        public static float AI_INTERVAL_ADJUSTMENT_FACTOR_MAX = 10f;
        public static float RESOURCE_ADJUSTMENT_FACTOR_MIN = 0.5f;
		public static float RESOURCE_ADJUSTMENT_FACTOR_MAX = 2f;
		public static float CRITICS_ADJUSTMENT_FACTOR_MIN = 0;
		public static float CRITICS_ADJUSTMENT_FACTOR_MAX = 2;

		private i18n eventsI18n;
		/// <summary>
		/// Builds the translator on first read, passing null and the events pack path, and then
		/// returns that same cached instance. If EVENTS_TRANSLATION_PACK_PATH is changed after the
		/// first read, the cached translator does not pick up the new path.
		/// </summary>
		public i18n EventsI18n {
			get {
				if (eventsI18n == null) {
					eventsI18n = new i18n(null, EVENTS_TRANSLATION_PACK_PATH);
				}
				return eventsI18n;
			}
		}
        public static string EVENTS_TRANSLATION_PACK_PATH = "LanguagePacksEvents/";

        /// <summary>
        /// Each of the three difficulty sets is an asset that resolves a chapter number to its
        /// tuning through GetDifficultyForChapter. The caller chooses which set to use.
        /// </summary>
        [SerializeField] DifficultyConfigurationsChapter easyDifficultyConfiguration;
        [SerializeField] public DifficultyConfigurationsChapter EasyDifficultyConfiguration { get { return easyDifficultyConfiguration; } }
        [SerializeField] DifficultyConfigurationsChapter normalDifficultyConfiguration;

        [SerializeField] public DifficultyConfigurationsChapter NormalDifficultyConfiguration { get { return normalDifficultyConfiguration; } }
        [SerializeField] DifficultyConfigurationsChapter hardDifficultyConfiguration;

        [SerializeField] public DifficultyConfigurationsChapter HardDifficultyConfiguration { get { return hardDifficultyConfiguration; } }
        /// <summary>
        /// Both "ThisPlayMode" limits are computed from the PlayMode property. That property
        /// resolves to Normal, so these return Normal's last sector and last chapter.
        /// </summary>
        public int LastSectorNumberForThisPlayMode { get { return PlayMode.GetLastSectorNumber(); } }
        public int LastChapterNumberForThisPlayMode { get { return PlayMode.GetLastChapterNumber(); } }
        [SerializeField] private PlayMode playMode;
        /// <summary>
        /// The "AllPlayMode" limits come from a static helper and do not depend on this instance's
        /// play mode.
        /// </summary>
        public int LastChapterNumberForAllPlayMode { get { return PlayModeExtensions.GetMaxChapterNumber(); } }
        public int MaxSectorNumberForAllPlayMode { get { return PlayModeExtensions.GetMaxSectorNumber(); } }
        /// <summary>
        /// The getter writes Normal into the serialized field before returning it. Whatever value
        /// the inspector holds, the result is always Normal, and every member built on it,
        /// including StoryConfiguration and the last sector and chapter numbers, works from Normal.
        /// </summary>
        public PlayMode PlayMode { get { playMode = PlayMode.Normal; return playMode; } }
        

        /// <summary>
        /// Start and max values are independent serialized ints; nothing here checks that a start
        /// value stays at or below its max.
        /// </summary>
        [SerializeField] int fuelStart = 20;
        public int FuelStart { get { return fuelStart; } }
        [SerializeField] int fuelMax = 20;
        public int FuelMax { get { return fuelMax; } }
        [SerializeField] int commandosStart = 10;
        public int CommandosStart { get { return commandosStart; } }
        [SerializeField] int commandosMax = 10;
        public int CommandosMax { get { return commandosMax; } }
        [SerializeField] int scrapMax = 1000;
        public int ScrapMax { get { return scrapMax; } }
        [HeaderAttribute("Story")]
        [SerializeField] StoryConfiguration normalStoryConfiguration;
        [SerializeField] StoryConfiguration betaStoryConfiguration;
        [SerializeField] StoryConfiguration demoStoryConfiguration;

        #region NonExpedition fields and properties
        
        [SerializeField] Definitions definitions;
        public Definitions GameDefinitions { get { return definitions; } }
        
        public override bool ShouldTestDatabasePresence { get { return false; } }
        [SerializeField, GenericDatabaseId(DatabaseType.Battleships, true)] List<string> startingBattleshipIds;
        public List<string> StartingBattleshipIds { get { return startingBattleshipIds; } }
        /// <summary>
        /// res starts as the normal story, so any play mode not covered by the switch also gets the
        /// normal one. With PlayMode resolving to Normal, the first case is the one taken.
        /// </summary>
        public StoryConfiguration StoryConfiguration {
            get {
                StoryConfiguration res = normalStoryConfiguration;
                switch (PlayMode) {
                    case PlayMode.Normal: res = normalStoryConfiguration; break;
                    case PlayMode.Demo: res = demoStoryConfiguration; break;
                    case PlayMode.Beta: res = betaStoryConfiguration; break;
                }
                return res;
            }
        }
        [HeaderAttribute("Debug")]
        [SerializeField] bool allowDebugShortcuts;
        public bool AllowDebugShortcuts { get { return allowDebugShortcuts; } }

        private bool debugEventSelectionIsVisible;
        /// <summary>
        /// The gate reads the global GameConfig.Configuration, not this instance's
        /// allowDebugShortcuts. The setter stores the value even when shortcuts are off, so a
        /// stored true shows up again as soon as shortcuts are enabled.
        /// </summary>
        public bool DebugEventSelectionIsVisible {
            get {
                if (!GameConfig.Configuration.AllowDebugShortcuts) {
                    return false;
                }
                return debugEventSelectionIsVisible;
            }
            set { debugEventSelectionIsVisible = value; }
        }

        [HeaderAttribute("Configs")]
        [SerializeField] ExpeditionConfiguration expeditionConfiguration;
        public ExpeditionConfiguration ExpeditionConfiguration { get { return expeditionConfiguration; } }
        [SerializeField] ShopConfiguration shopConfiguration;
        public ShopConfiguration ShopConfiguration { get { return shopConfiguration; } }
        [SerializeField] NavigationConfiguration navigationConfiguration;
        public NavigationConfiguration NavigationConfiguration { get { return navigationConfiguration; } }
        [SerializeField] FightConfiguration fightConfiguration;
        public FightConfiguration FightConfiguration { get { return fightConfiguration; } }
        [SerializeField] ColorsConfiguration colorsConfiguration;
        public ColorsConfiguration ColorsConfiguration { get { return colorsConfiguration; } }
        [SerializeField] UpgradeConfiguration upgradeConfiguration;
        public UpgradeConfiguration UpgradeConfiguration { get { return upgradeConfiguration; } }
        [SerializeField] TimingsConfiguration timingsConfiguration;
        public TimingsConfiguration TimingsConfiguration { get { return timingsConfiguration; } }
        [SerializeField] CursorsConfiguration cursorsConfiguration;
        public CursorsConfiguration CursorsConfiguration { get { return cursorsConfiguration; } }
        [SerializeField] IconsConfiguration iconsConfiguration;
        public IconsConfiguration IconsConfiguration { get { return iconsConfiguration; } }
        [SerializeField] AuxiliarySystemConfiguration auxiliarySystemsConfig;
        public AuxiliarySystemConfiguration AuxiliarySystemsConfig { get { return auxiliarySystemsConfig; } }
        [SerializeField] OfficerConfiguration officerConfiguration;
        public OfficerConfiguration OfficerConfiguration { get { return officerConfiguration; } }
        [SerializeField] EventsConfiguration eventsConfiguration;
        public EventsConfiguration EventsConfiguration { get { return eventsConfiguration; } }
        [SerializeField] ChaptersConfiguration chaptersConfiguration;
        public ChaptersConfiguration ChaptersConfiguration { get { return chaptersConfiguration; } }

        [HeaderAttribute("Dialogs")]
        [SerializeField] List<SupportedLanguages> languagesInGame;
        [SerializeField] RiskyDialogOverride riskyDialogOverride;
        public List<SupportedLanguages> LanguagesInGame { get { return languagesInGame; } }
        public RiskyDialogOverride RiskyDialogOverride { get { return riskyDialogOverride; } }
        [SerializeField] bool forceAllLanguagesForDialogs;
        public bool ForceAllLanguagesForDialogs { get { return forceAllLanguagesForDialogs; } }
        public static string CSV_TEXT_TRANSLATION_BASE_PATH = "SerializedTranslations/";
        /// <summary>
        /// Static initializers run in textual order, so the base path is already set here and this
        /// resolves to
        /// "SerializedTranslations/SerializedLanguagePacks/CSVTranslationPackMaster.csv". Changing
        /// the base path later does not update this string.
        /// </summary>
        public static string INTERFACE_TRANSLATION_IMPORT_CSV_MASTER_PATH = Configuration.CSV_TEXT_TRANSLATION_BASE_PATH + "SerializedLanguagePacks/CSVTranslationPackMaster.csv";
        public static SupportedLanguages MASTER_LANG_FOR_TRANSLATED_TEXTS = SupportedLanguages.EN;




        #endregion
        

        #region private 
        #region MASTERFILES
        /// <summary>
        /// OnValidate sorts this list in place by fileName, so the stored order is alphabetical
        /// after each validation.
        /// </summary>
        [SerializeField] List<EventFileToImport> eventFilesToImport;
        public List<EventFileToImport> EventFilesToImport { get { return eventFilesToImport; } }
        #endregion
        public const string eventsSourceFileRoot = "MasterEventsSources/";
        #endregion
        [SerializeField] List<int> chapterToExcludeFromExport;
        public List<int> ChapterToExcludeFromExport { get { return chapterToExcludeFromExport; } }
        [SerializeField] List<DialogLocalizerDefinition> dialogsToExcludeFromExport;
        public List<DialogLocalizerDefinition> DialogsToExcludeFromExport { get { return dialogsToExcludeFromExport; } }
        [SerializeField] List<DialogSpeakerPictures> speakerPictures;
        public List<DialogSpeakerPictures> SpeakerPictures { get { return speakerPictures; } }
        [HeaderAttribute("Fonts")]
        [SerializeField] TMP_FontAsset interfaceFontAsset;
        [SerializeField] TMP_FontAsset interfaceFontBoldAsset;
        [SerializeField] TMP_FontAsset eventFontAsset;
        public TMP_FontAsset InterfaceFontAsset {
            get {
                return interfaceFontAsset;
            }
        }
        public TMP_FontAsset InterfaceFontBoldAsset {
            get {
                return interfaceFontBoldAsset;
            }
        }
        public TMP_FontAsset EventFontAsset {
            get {
                return eventFontAsset;
            }
        }
        /// <summary>
        /// Depth-first walk that puts each font before its fallbacks, recursing through each
        /// fallback table. For example, root A with fallbacks [B, C], where B falls back to [D],
        /// yields [A, B, D, C]. A font reached through two paths appears twice, because nothing
        /// removes duplicates.
        /// </summary>
        List<TMP_FontAsset> GetAllFontsWithFallbacks(TMP_FontAsset _rootFont) {
            List<TMP_FontAsset> result = new List<TMP_FontAsset>();
            result.Add(_rootFont);
            foreach (TMP_FontAsset fallbackFont in _rootFont.m_FallbackFontAssetTable) {
                result.AddRange(GetAllFontsWithFallbacks(fallbackFont));
            }
            return result;
        }
        public List<TMP_FontAsset> GetAllInterfaceFontsWithFallbacks() { return GetAllFontsWithFallbacks(InterfaceFontAsset); }
        /// <summary>
        /// Reads the field directly rather than the property; both give the same value.
        /// </summary>
        public List<TMP_FontAsset> GetAllInterfaceFontsBoldWithFallbacks() { return GetAllFontsWithFallbacks(interfaceFontBoldAsset); }
        public List<TMP_FontAsset> GetAllEventFontsWithFallbacks() { return GetAllFontsWithFallbacks(EventFontAsset); }
        #region DebugAndDev
        #region DEBUG KEYS
        /// <summary>
        /// Each debug setting pairs a preference key with a PROD_VALUE constant. The properties
        /// return the constant, so within this class the setting is fixed at compile time and the
        /// key is never looked up.
        /// </summary>
        public const string PREFNAME_BATTLESHIP_DEFINITION = "cryingsuns.debug.battleshipDefinition";
        /// <summary>
        /// [DEV] if not null default start value
        /// </summary>
        public const BattleshipDefinition BATTLESHIP_DEFINITION_PROD_VALUE = null;
        /// <summary>
        /// Always null, because it returns the constant.
        /// </summary>
        public BattleshipDefinition DebugBattleshipDefinition { get { return BATTLESHIP_DEFINITION_PROD_VALUE; } }

        /// <summary>
        /// Pref key to save the path of a run state
        /// </summary>
        public const string PREFNAME_RUN_STATE = "cryingsuns.debug.runState";
        /// <summary>
        /// [DEV] if not null default start value
        /// </summary>
        public const string RUN_STATE_PROD_VALUE = null;
        /// <summary>
        /// Always null, because it returns the constant.
        /// </summary>
        public string DebugRunStatePath { get { return RUN_STATE_PROD_VALUE; } }
        /// <summary>
        /// Pref key to activate or deactivate the record mode
        /// </summary>
        public const string PREFNAME_RECORD_MODE = "cryingsuns.debug.recordMode";
        /// <summary>
        /// [DEV] if not null default start value
        /// </summary>
        public const bool RECORD_MODE_PROD_VALUE = false;
        /// <summary>
        /// Always false, because it returns the constant.
        /// </summary>
        public bool RecordMode { get { return RECORD_MODE_PROD_VALUE; } }
        /// <summary>
        /// Pref key to speedUp the game for debugging purpose
        /// </summary>
        public const string PREFNAME_SPEED_UP = "cryingsuns.debug.speedUp";
        /// <summary>
        /// [DEV] if not null default start value
        /// </summary>
        public const bool SPEED_UP_PROD_VALUE = false;

		/// <summary>
		/// [DEV] Debug param to override difficulty for tests
		/// </summary>
		public const string PREFNAME_DIFFICULTY_OVERRIDE = "cryingsuns.debug.difficultyOverride";
        public const Difficulty DIFFICULTY_OVERRIDE_PROD_VALUE = Difficulty.None;
        /// <summary>
        /// Always Difficulty.None. By the same pattern, BaseTimeScale resolves to 1, because
        /// SpeedUpforDebug returns the false constant.
        /// </summary>
        public Difficulty DifficultyOverride { get { return DIFFICULTY_OVERRIDE_PROD_VALUE; } }

        /// <summary>
        /// [DEV] Debug param to force time acceleration
        /// </summary>
        public float BaseTimeScale { get { return SpeedUpforDebug ? 20 : 1; } }

		/// <summary>
		/// [DEV] Debug param HangarOverflowAllowed
		/// </summary>
		public bool HangarOverflowAllowed { get { return hangarOverflowAllowed; } }

		/// <summary>
		/// [DEV] Debug param AllowNavTeleport
		/// </summary>
		public bool AllowNavTeleport { get { return allowNavTeleport; } }
        /// <summary>
        /// Flips the flag behind AllowNavTeleport and then has BuildManifest.Instance rebuild its
        /// text so it shows the new state.
        /// </summary>
        public void ToggleNavTeleport() {
            allowNavTeleport = !allowNavTeleport;
            BuildManifest.Instance.RefreshText();
        }
        /// <summary>
        /// Same pattern as ToggleNavTeleport, applied to the hangar-overflow flag.
        /// </summary>
        public void ToggleHangarOverflowAllowed() {
            hangarOverflowAllowed = !hangarOverflowAllowed;
            BuildManifest.Instance.RefreshText();
        }
        public const string PREFNAME_ALLOW_NAV_TELEPORT = "cryingsuns.debug.allowNavTeleport";
        public const bool ALLOW_NAV_TELEPORT_PROD_VALUE = false;
        /// <summary>
        /// These two flags are not serialized and start false. They change only through the toggle
        /// methods above.
        /// </summary>
        bool allowNavTeleport;
		bool hangarOverflowAllowed;

		/// <summary>
		/// [DEV] Debug param to speedUp the game for debugging purpose
		/// </summary>
		public bool SpeedUpforDebug { get { return SPEED_UP_PROD_VALUE; } }

        /// <summary>
        /// [DEV] Allow unobfuscated changes in editor for quicker dev tests
        /// </summary>
        public const string PREFNAME_ALLOW_UNOBFUSCATED_IN_EDITOR = "cryingsuns.debug.allowUnbfuscatedSave";
        public const bool ALLOW_UNOBFUSCATED_SAVE_IN_EDITOR_PROD_VALUE = false;

        /// <summary>
        /// [SKIP STORY]
        /// </summary>
        public const string PREFNAME_SKIP_STORY = "cryingsuns.debug.skipStory";
        public const bool SKIP_STORY_PROD_VALUE = false;
        /// <summary>
        /// [SKIP STORY PREMISES]
        /// </summary>
        public const string PREFNAME_SKIP_STORY_PREMISES = "cryingsuns.debug.skipStoryPremises";
        public const bool SKIP_STORY_PREMISES_PROD_VALUE = false;
        /// <summary>
        /// [SKIP STORY]
        /// </summary>
        public bool SkipStory { get { return SKIP_STORY_PROD_VALUE; } }

        /// <summary>
        /// [SKIP STORY PREMISES]
        /// </summary>
        public bool SkipStoryPremises { get { return SKIP_STORY_PREMISES_PROD_VALUE; } }

        /// <summary>
        /// [SPEED OF SPECIAL ABILITIES]
        /// </summary>
        public static float ConvertSpeedFactorToCooldownPercent(float _speedFactor) { return 1.0f / _speedFactor; }
        #endregion

        /// <summary>
        /// Always false, because it returns the constant.
        /// </summary>
        public bool SkipTutorials { get { return SKIP_TUTORIALS_PROD_VALUE; } }
        public const string PREFNAME_SKIP_TUTORIALS = "cryingsuns.debug.skipTutorials";
        public const bool SKIP_TUTORIALS_PROD_VALUE = false;

        /// <summary>
        /// Always false, because it returns the constant.
        /// </summary>
        public bool SkipFights { get { return SKIP_FIGHTS_PROD_VALUE; } }
        public const string PREFNAME_SKIP_FIGHTS = "cryingsuns.debug.skipFights";
        public const bool SKIP_FIGHTS_PROD_VALUE = false;
        
        /// <summary>
        /// Returns a literal false. CONFINED_SOUND_DEV_VALUE is not read by this property.
        /// </summary>
        public bool PlaySoundInConfinedMode { get { return false; } }
        public const string PREFNAME_CONFINED_SOUND = "cryingsuns.debug.confinedSound";
        public const bool CONFINED_SOUND_DEV_VALUE = true;

        /// <summary>
        /// [DEBUG] INVINCIBILITY MODE
        /// </summary>
        public bool InvincibleHCOs { get; private set; }
        /// <summary>
        /// Both flags have private setters and change only through ResetDebugInvincibility and
        /// ToggleInvincibility.
        /// </summary>
        public bool InvinciblePlayer { get; private set; }

        /// <summary>
        /// Clears both invincibility modes without logging and without refreshing BuildManifest.
        /// </summary>
        public void ResetDebugInvincibility() {
            InvincibleHCOs = false;
            InvinciblePlayer = false;
        }

        /// <summary>
        /// The two modes exclude each other: toggling one clears the other. Starting from both
        /// false, ToggleInvincibility(true) gives player true and HCOs false. A following
        /// ToggleInvincibility(false) then gives player false and HCOs true.
        /// </summary>
        public void ToggleInvincibility(bool _justforPlayer) {
            if (_justforPlayer) {
                InvincibleHCOs = false;
                InvinciblePlayer = !InvinciblePlayer;
            } else {
                InvinciblePlayer = false;
                InvincibleHCOs = !InvincibleHCOs;
            }

            Debug.LogWarningFormat("[CHEAT] PlayerInvincibility: {0}, General Invincibility: {1}", InvinciblePlayer, InvincibleHCOs);
            // Unlike the nav and hangar toggles, this refresh only happens when a BuildManifest
            // instance exists.
            if (BuildManifest.Instance != null) {
                BuildManifest.Instance.RefreshText();
            }
        }
        #endregion
        /// <summary>
        /// Linear List.Contains check against the serialized language list.
        /// </summary>
        public bool IsLanguageSupported(SupportedLanguages _language) {
            return languagesInGame.Contains(_language);
        }
        #region fields & properties
        /// <summary>
        /// Read from PlayerPrefs on every access, with nothing cached. If no choice is stored, the
        /// default string "EN" parses to SupportedLanguages.EN. Enum.Parse is case-sensitive here
        /// and throws ArgumentException for a stored name that is not a member.
        /// </summary>
        public SupportedLanguages CurrentLanguage { get {
            string lang = PlayerPrefs.GetString("SelectedLanguage", SupportedLanguages.EN.ToString());
            return (SupportedLanguages)Enum.Parse(typeof(SupportedLanguages), lang);
        } }
        public const string LANGUAGE_SELECTION_TRANSLATION_PREFFIX = "cs.menu.language.selection.label.";

        #endregion
        /// <summary>
        /// Refreshes the speaker picture descriptions, then sorts the event import list and updates
        /// each entry's editor label.
        /// </summary>
        private void OnValidate() {
            foreach (var dsp in SpeakerPictures) {
                dsp.RefreshDescription();
            }

            // string.CompareTo uses culture-sensitive comparison. Labels are updated after
            // sorting, so they are computed over the final order.
            EventFilesToImport.Sort((EventFileToImport eventFileA, EventFileToImport eventFileB) => eventFileA.fileName.CompareTo(eventFileB.fileName));
            foreach(var eventFile in EventFilesToImport) {
                eventFile.UpdateEditorLabel();
            }
        }
        
		/// <summary>
		/// Chapters 1 to 5 each map to a single faction. In chapter 6 the faction depends on the
		/// sector: for example, (6, 3) gives houseas and (6, 1) gives pirate. Unknown numbers
		/// trigger a failing assertion and then fall back, giving scrapper for an unknown chapter
		/// and pirate for an unknown chapter 6 sector.
		/// </summary>
		public static FactionName GetMainFaction(int _chapterNumber, int _sectorNumber) {
			switch (_chapterNumber) {
				case 1: return FactionName.scrapper;
				case 2: return FactionName.church;
				case 3: return FactionName.houseas;
				case 4: return FactionName.housekb;
				case 5: return FactionName.empire;
				case 6: 
					switch (_sectorNumber) {
						case 1: return FactionName.pirate;
						case 2: return FactionName.housekb;
						case 3: return FactionName.houseas;
						case 4: return FactionName.church;
						default:
							// Assert.IsTrue(false) reports the unhandled sector. The fallback
							// value on the next line is what the caller gets if execution
							// continues.
							Assert.IsTrue(false, "Chapter 6, SectorNumber not implemented " + _sectorNumber);
							return FactionName.pirate;
					}
				default: 
					Assert.IsTrue(false, "CurrentChapterNumber not implemented " + _chapterNumber);
					return FactionName.scrapper;
			}
		}
    }

    #region CURSOR CLASSES
    /// <summary>
    /// Plain serializable holder of cursor textures, one read-only property per field, with no
    /// logic.
    /// </summary>
    [Serializable]
    public class CursorsConfiguration {
        public Texture2D ActionNotPossible { get { return actionNotPossible; } }
        public Texture2D DefaultCursor { get { return defaultCursor; } }
        public Texture2D ClickableCursor { get { return clickableCursor; } }
        public Texture2D ClickedCursor { get { return clickedCursor; } }
        public Texture2D UnclickableCursor { get { return unclickableCursor; } }
        public Texture2D FastforwardCursor { get { return fastforwardCursor; } }
        public Texture2D RepairCursor { get { return repairCursor; } }
        public Texture2D ControlCursor { get { return controlCursor; } }
        public Texture2D ChaseCursor { get { return chaseCursor; } }
        public Texture2D TargetCursor { get { return targetCursor; } }
        public Texture2D MoveCursor { get { return moveCursor; } }
        public Texture2D CriticalLockedCursor { get { return criticalLockedCursor; } }
        [SerializeField] Texture2D actionNotPossible;
        [SerializeField] Texture2D defaultCursor;
        [SerializeField] Texture2D clickableCursor;
        [SerializeField] Texture2D clickedCursor;
        [SerializeField] Texture2D unclickableCursor;
        [SerializeField] Texture2D fastforwardCursor;
        [SerializeField] Texture2D repairCursor;
        [SerializeField] Texture2D controlCursor;
        [SerializeField] Texture2D chaseCursor;
        [SerializeField] Texture2D targetCursor;
        [SerializeField] Texture2D moveCursor;
        [SerializeField] Texture2D criticalLockedCursor;
    }

    public static class DifficultyTools {
        /// <summary>
        /// Difficulty.None shows as "-". For any other value, the key is "cs.difficulty." followed
        /// by the lowercased member name, so a member named ABC looks up "cs.difficulty.abc". The
        /// translated text is then uppercased. ToLower and ToUpper use the current culture.
        /// </summary>
        public static string EToRank(this Difficulty _difficulty) {
            if (_difficulty == Difficulty.None) return "-";
            return CryingSuns.Tools.Internationalization.i18n.t("cs.difficulty." + _difficulty.ToString().ToLower()).ToUpper();
        }
    }

    /// <summary>
    /// Tuning for one chapter at one difficulty. The fields are serialized with the defaults shown
    /// and exposed read-only.
    /// </summary>
    [Serializable, CreateAssetMenu(fileName = "DifficultyConfigurationNormal", menuName = "Crying Suns/DifficultyConfiguration")]
    public class DifficultyConfiguration : GenericDefinition {
        [SerializeField] int maxSupportDock = 2;
        public int MaxSupportDock { get { return maxSupportDock; } }
        [SerializeField] int additionaPlayerHullBarUpgrade = 0;
        [SerializeField] int additionaPlayerHullLifeUpgrade = 0;
        public int AdditionaPlayerHullBarUpgrade { get { return additionaPlayerHullBarUpgrade; } }

        public int AdditionaPlayerHullLifeUpgrade { get { return additionaPlayerHullLifeUpgrade; } }
        [SerializeField] int maxSquadronDock = 4;
        public int MaxSquadronDock { get { return maxSquadronDock; } }
        [SerializeField] float resourcesAdjustedFactor = 1f;
        public float ResourcesAdjustedFactor { get { return resourcesAdjustedFactor; } }
        [SerializeField] float aiIntervalAdjustedFactor = 1f;
        public float AiIntervalAdjustedFactor { get { return aiIntervalAdjustedFactor; } }
        [SerializeField] int startingScrap = 30;
        public int StartingScrap { get { return startingScrap; } }
        [SerializeField] float additionalEnemySquadronLockDuration = 6f;
        public float AdditionalEnemySquadronLockDuration { get { return additionalEnemySquadronLockDuration; } }
        [SerializeField] int visitedSectorPOIForDifficultyIncrease = 8;
        public int VisitedSectorPOIForDifficultyIncrease { get { return visitedSectorPOIForDifficultyIncrease; } }
        [SerializeField] float enemyLifeFactor = 1f;
        public float EnemyLifeFactor { get { return enemyLifeFactor; } }
        [HeaderAttribute("Scrapper Boss")]
        [SerializeField, GenericDatabaseId(DatabaseType.Squadrons, true)] string scrapperBossSquadronKey = "drone-mk3-scrapper";
        public string ScrapperBossSquadronKey { get { return scrapperBossSquadronKey; } }
        [SerializeField] int scrapperBossReinforcementFullLifeCount = 0; 
        public int ScrapperBossReinforcementFullLifeCount { get { return scrapperBossReinforcementFullLifeCount; } }
        [SerializeField] int scrapperBossReinforcementMaxCount = 0;
        public int ScrapperBossReinforcementMaxCount { get { return scrapperBossReinforcementMaxCount; } }
        [HeaderAttribute("Final chapter Boss")]
        [SerializeField] int lastBossLifeBarCount = 2;
        public int LastBossLifeBarCount { get { return lastBossLifeBarCount; } }
        [SerializeField] int lastBossLifePerBar = 100;
        public int LastBossLifePerBar { get { return lastBossLifePerBar; } }
        public override bool ShouldTestDatabasePresence { get { return false; } }
    }

    /// <summary>
    /// Holds one DifficultyConfiguration per chapter for a single difficulty level.
    /// </summary>
    [Serializable, CreateAssetMenu(fileName = "DifficultyConfigurationsChapter", menuName = "Crying Suns/DifficultyConfigurationsChapter")]
    public class DifficultyConfigurationsChapter : GenericDefinition {
        [SerializeField] DifficultyConfiguration chapter1Difficulty;
        [SerializeField] DifficultyConfiguration chapter2Difficulty;
        [SerializeField] DifficultyConfiguration chapter3Difficulty;
        [SerializeField] DifficultyConfiguration chapter4Difficulty;
        [SerializeField] DifficultyConfiguration chapter5Difficulty;
        [SerializeField] DifficultyConfiguration chapter6Difficulty;
        public override bool ShouldTestDatabasePresence { get { return false; } }
        /// <summary>
        /// Maps chapters 1 to 6 to their fields, for example 3 gives chapter3Difficulty. Any other
        /// number, including 0 or 7, fails the assertion and falls back to the chapter 6 asset.
        /// </summary>
        public DifficultyConfiguration GetDifficultyForChapter(int _chapter) {
            switch (_chapter) {
                case 1: return chapter1Difficulty; 
                case 2: return chapter2Difficulty; 
                case 3: return chapter3Difficulty; 
                case 4: return chapter4Difficulty; 
                case 5: return chapter5Difficulty; 
                case 6: return chapter6Difficulty; 
                default: Assert.IsTrue(false, "Unknown chapter " + _chapter); return chapter6Difficulty; 
            }
        }
    }

    /// <summary>
    /// Serializable event settings. The percentages and thresholds are read-only after editing, and
    /// the one method checks run state against them.
    /// </summary>
    [Serializable]
    public class EventsConfiguration : IDefinitionSubItem {
        #region FIELDS & PROPERTIES
        [HeaderAttribute("Anomaly repartition")]
        [SerializeField] float anomalyforcedFightPercent = 52.3f;
        public float AnomalyForcedFightPercent { get { return anomalyforcedFightPercent; } }
        [SerializeField] float anomalyPolice = 2.7f;
        public float AnomalyPolice { get { return anomalyPolice; } }
        [SerializeField] float anomalyNegative = 11.9f;
        public float AnomalyNegative { get { return anomalyNegative; } }
        [SerializeField] float anomalyPositive = 34.1f;
        public float AnomalyPositive { get { return anomalyPositive; } }

        [HeaderAttribute("Faction repartition")]
        [SerializeField, Range(0, 1)] float mainFactionPercent = 0.4f;
        public float MainFactionPercent { get { return mainFactionPercent; } }
        [SerializeField, Range(0, 1)] float noFactionPercent = 0.2f;
        public float NoFactionPercent { get { return noFactionPercent; } }

        [SerializeField, Range(0, 1)] float notMainPirate = 0.12f;
        [SerializeField, Range(0, 1)] float notMainScrapper = 0.08f;
        [SerializeField, Range(0, 1)] float notMainHouseAS = 0.05f;
        [SerializeField, Range(0, 1)] float notMainHouseKB = 0.05f;
        [SerializeField, Range(0, 1)] float notMainEmpire = 0.05f;
        [SerializeField, Range(0, 1)] float notMainChurch = 0.05f;
        public float NotMainPirate { get { return notMainPirate; } }
        public float NotMainScrapper { get { return notMainScrapper; } }
        public float NotMainHouseAS { get { return notMainHouseAS; } }
        public float NotMainHouseKB { get { return notMainHouseKB; } }
        public float NotMainEmpire { get { return notMainEmpire; } }
        public float NotMainChurch { get { return notMainChurch; } }


        [HeaderAttribute("General")]
        [SerializeField, GenericDatabaseId(DatabaseType.Events, true)] List<string> firstAnomalies;
        public List<string> FirstAnomalies { get { return firstAnomalies; } }

        [SerializeField, GenericDatabaseId(DatabaseType.Events, true)] string forcedCryopod;
        public string ForcedCryopod { get { return forcedCryopod; } }

        /// <summary>
        /// Thresholds compared with the run's counters in PlayerCanHaveBadEvent.
        /// </summary>
        [SerializeField] int maxEventForOneNegative = 5;
        [SerializeField] int maxAnomalyEventForOneNegative = 3;
        public int MaxEventForOneNegative { get { return maxEventForOneNegative; } }
        public int MaxAnomalyEventForOneNegative { get { return maxAnomalyEventForOneNegative; } }

        [SerializeField, Range(0, 1)] float riskySuccessChance = 0.7f;
        public float RiskySuccessChance { get { return riskySuccessChance; } }

        #endregion
        #region METHODS
        /// <summary>
        /// Returns true only when both counters have reached their limits. With the defaults 5 and
        /// 3, counters (5, 3) give true; (6, 2) give false because the anomaly counter is still
        /// below 3.
        /// </summary>
        public bool PlayerCanHaveBadEvent() {
            // The limits come from the global GameConfig.Configuration.EventsConfiguration, not
            // from this instance's fields, so on any other instance its own values are ignored.
            var cantBadEvent = GameState.CurrentRunState.eventCountSinceLastNegativeEvent < GameConfig.Configuration.EventsConfiguration.MaxEventForOneNegative;
            var cantBadAnomalyEvent = GameState.CurrentRunState.anomalyEventCountSinceLastNegativeEvent < GameConfig.Configuration.EventsConfiguration.MaxAnomalyEventForOneNegative;
            return !(cantBadEvent || cantBadAnomalyEvent);
        }
        #endregion
    }
        #endregion
}
