/*
 * Holds the state of one run: chapter and sector counters, the seeded randomizers, the current
 * sector's navigation model, the player state, quests, shop history, officer exclusions and
 * difficulty. Initialize and NextSector build sector graphs, and fights, drops, officers and shops
 * are picked through tag filters built from the sector, the chapter and the difficulty.
 * ApplyOutcome raises the listener events and then changes resources, battleship contents and
 * alert counters. SavePreFightState snapshots the run before a fight; GetPostFightResults compares
 * that snapshot with the live state and produces items that ApplyOutcome can replay.
 * ToSerializableData and CreateFromData write and rebuild these fields, and much of the class
 * reads and writes GameState's save and player state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Analytics;
using CryingSuns.Events;
using CryingSuns.Fight;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Serialization;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns {
	public class RunState {
		private const int MAX_EVENT_WITHOUT_REDUNDANCY = 10;
		/// <summary>
		/// Height of the navigation graph zone; ComputeGraphZone derives the width from it using
		/// the screen aspect ratio.
		/// </summary>
		public const float DEFAULT_GRAPHZONE_SIZE = 10.0f;
		private PlayerStatus.PlayerState playerState;
		
		/// <summary>
		/// ApplyOutcome raises these before it changes any resource or battleship state. Each one
		/// fires only when it has a subscriber and the outcome carries that kind of content.
		/// </summary>
		public event UnityAction<OutcomeResult> OnResourcesGenerated;
		public event UnityAction<OutcomeResult> OnInventoryGenerated;
		public event UnityAction<string> OnFightGenerated;
		public event UnityAction<string> OnEventGenerated;

		public PlayerStatus.PlayerState PlayerState {
			get => playerState;
		}
		
		/// <summary>
		/// Snapshot written by SavePreFightState. GetPostFightResults reads it, so
		/// SavePreFightState must run first or the comparison has no baseline.
		/// </summary>
		private SerializableRunState preFightState;

		/// <summary>
		/// A plain delegate field rather than an event, so any holder can assign or invoke it.
		/// NextSector invokes it after the new graph is built, and only outside confined mode.
		/// </summary>
		public UnityAction OnSectorChanged;
		public SeededRandomizer currentRunRandomizer;
		/// <summary>
		/// Replaced by a new child of the run randomizer on every NextSector. BuildNewSectorGraph
		/// derives its own child from it unless the map seed is fixed.
		/// </summary>
		private SeededRandomizer currentSectorRandomizer;
		public SeededRandomizer CurrentSectorRandomizer => currentSectorRandomizer;

		private NavigationModel currentSectorNavigationModel;
		
		private float runStartingTime;
		
		/// <summary>
		/// An AND operator holding "!#id" exclusions for non-procedural officers already picked or
		/// already aboard, so the same officer is not offered twice. ExistingOfficerFilter creates
		/// it lazily.
		/// </summary>
		private TagFilterOperator existingOfficerFilter;
		
		/// <summary>
		/// Both counters start at 1. CreateFromData overwrites them from saved data.
		/// </summary>
		private int sectorNumber = 1;
		private int chapterNumber = 1;
		public int SectorNumber {
			get { return sectorNumber; }
		}
		
		public bool IsOpeningSector {
			get { return SectorNumber == 1; }
		}

		public bool IsFirstSectorOfChapter {
			get { return SectorNumber == 1; }
		}

		/// <summary>
		/// Compares against the configured maximum sector number; IsLastSystemOfRun also requires
		/// the player to stand in the Exit system.
		/// </summary>
		public bool IsLastSectorOfChapter {
			get { return SectorNumber == GameConfig.Configuration.MaxSectorNumberForAllPlayMode; }
		}

		public bool IsLastSystemOfRun {
			get { return IsLastSectorOfChapter && PlayerState.CurrentSystem.Type == SystemType.Exit; }
		}
		
		public bool IsLastChapter {
			get { return ChapterNumber == GameConfig.Configuration.LastChapterNumberForThisPlayMode; }
		}

		public bool IsLastSystemAndLastChapter {
			get { return IsLastSystemOfRun && IsLastChapter; }
		}

		public int ChapterNumber {
			get {
				return chapterNumber;
			}
		}

		/// <summary>
		/// When the named achievement is unlocked, returns the first skin key. Otherwise the
		/// chapter selects a battleship key, with chapter 1 mapping to index 0. Returns null for a
		/// chapter of 0 or below, or one past the array length.
		/// </summary>
		public string VictoryUnlockKey {
			get {
				var reachEnd = GameState.CurrentSaveState.AchievementsModel.IsAchievementUnlocked("achievement_win_all_chapers_with_all_bs_hard");
				//the skin is a special reward if the player won all chapters with HARD difficulty with all the Battleships...
				if(reachEnd) return SaveState.UNLOCKABLE_IDAHO_SKINS[0];
				
				if (ChapterNumber > 0 && ChapterNumber <= SaveState.UNLOCKABLE_BATTLESHIPS.Length) return SaveState.UNLOCKABLE_BATTLESHIPS[ChapterNumber - 1];

				return null;
			}
		}

		public readonly List<string> questsInProgress = new List<string>();
		/// <summary>
		/// Recent shop types, oldest first, read by GetNextShop to avoid repeats. The list is
		/// trimmed to three entries before each pick, so it holds at most four afterwards.
		/// </summary>
		private List<string> lastShopsSeen = new List<string>();

		/// <summary>
		/// ApplyOutcome clears this flag whenever an outcome changes the alert, and adds the change
		/// amount to alertChangesRegistered.
		/// </summary>
		public bool alertChangesSeen = true;

		public string CutsceneDialogId = "";
		public string NextCutsceneDialogId = "";

		public NavigationModel CurrentSectorNavigationModel => currentSectorNavigationModel;
		private BattleshipState PlayerBattleship => GameState.PlayerState.Battleship;

		public float RunStartingTime => runStartingTime;
		public string OutcomeFilterId {
			get { return GetFightOutcomeId(sectorNumber); }
		}

		public string SurrenderOutcomeFilterId {
			get { return GetSurrenderOutcomeId(sectorNumber); }
		}

		/// <summary>
		/// Built on first access, so callers never get null even if ResetOfficerFilter was never
		/// called.
		/// </summary>
		public TagFilterOperator ExistingOfficerFilter {
			get {
				if (existingOfficerFilter == null) {
					ResetOfficerFilter();
				}
				return existingOfficerFilter;
			}
		}

		public FactionName MainFaction => Configuration.GetMainFaction(ChapterNumber, SectorNumber);

		/// <summary>
		/// This class never changes these two event counters; it only writes them to saved data and
		/// reads them back.
		/// </summary>
		public int eventCountSinceLastNegativeEvent = 0;
		public int anomalyEventCountSinceLastNegativeEvent = 0;
		public int alertChangesRegistered = 0;
		public int fightWonCount = 0;
		[SerializeField] private Difficulty difficulty;

		/// <summary>
		/// GetFightDefinitionFromFilter passes this to GetBossFilter, where it chooses among three
		/// bosses in chapter 6, sector 3.
		/// </summary>
		public int sector4BossKilledCount = 0;
		/// <summary>
		/// ApplyOutcome increments this for each second-tier officer gained. Once it reaches 1,
		/// random officer picks exclude tier 2.
		/// </summary>
		private int tier2OfficerGotCount = 0;

		public Difficulty RunDifficulty => difficulty;

		/// <summary>
		/// A configured override wins unless it is None. RunDifficulty ignores the override.
		/// </summary>
		public Difficulty CurrentDifficulty {
			get {
				if (GameConfig.Configuration.DifficultyOverride != Difficulty.None) return GameConfig.Configuration.DifficultyOverride;
				return difficulty;
			}
		}

		/// <summary>
		/// Picks the chapter's configuration for the active difficulty. Any other value, including
		/// None, fails the assertion and then falls back to Normal.
		/// </summary>
		public DifficultyConfiguration CurrentDifficultyConfiguration {
			get {
				switch (CurrentDifficulty) {
					case Difficulty.Easy: return GameConfig.Configuration.EasyDifficultyConfiguration.GetDifficultyForChapter(ChapterNumber);
					case Difficulty.Normal: return GameConfig.Configuration.NormalDifficultyConfiguration.GetDifficultyForChapter(ChapterNumber);
					case Difficulty.Hard: return GameConfig.Configuration.HardDifficultyConfiguration.GetDifficultyForChapter(ChapterNumber);
				}
				UnityEngine.Assertions.Assert.IsTrue(false, "Unknown difficulty "+CurrentDifficulty);
				return GameConfig.Configuration.NormalDifficultyConfiguration.GetDifficultyForChapter(ChapterNumber);
			}
		}

		public float ResourceAdjustedFactor { get { return CurrentDifficultyConfiguration.ResourcesAdjustedFactor; } }
		public float AiIntervalAdjustedFactor { get { return CurrentDifficultyConfiguration.AiIntervalAdjustedFactor; } }

		/// <summary>
		/// SetChapterNumber writes to GameState.CurrentSaveState, so the save state must exist
		/// before construction. Without a sector randomizer, a child of the run randomizer seeded
		/// with 0 is used; CreateFromData passes the saved one instead. The starting time uses
		/// unscaled time, so the time scale does not affect it.
		/// </summary>
		public RunState(SeededRandomizer _randomizer, int _chapterNumber , SeededRandomizer _sectorRandomizer = null) {
			currentRunRandomizer = _randomizer;
			playerState = new PlayerStatus.PlayerState();
			runStartingTime = Time.unscaledTime;
			SetChapterNumber(_chapterNumber);
			currentSectorRandomizer = _sectorRandomizer ?? currentRunRandomizer.CreateChild(seed: 0);
		}

		/// <summary>
		/// The quest list field is readonly, so saved quests are copied into the existing instance
		/// rather than replacing it. The assertion reports duplicates in the incoming list.
		/// </summary>
		public void LoadQuestsInProgress(List<string> _questsInProgress) {
			questsInProgress.Clear();
			
			Assert.IsFalse(_questsInProgress.ERemoveDuplicates(), "Quests in Progress should never have duplicates");
			questsInProgress.AddRange(_questsInProgress);
		}
		
		/// <summary>
		/// The assertions state three rules: each quest is unique, it carries the special=quest
		/// tag, and none are added in the last sector. The Contains check still blocks duplicates
		/// when assertions are compiled out.
		/// </summary>
		public void AddQuest(string _newQuestEventId) {
			EventDefinition newQuestEventDefinition = GameConfig.GetDefinition<EventDefinition>(DatabaseType.Events, _newQuestEventId);
			bool shouldAddEventId = !questsInProgress.Contains(_newQuestEventId);
			Assert.IsTrue(shouldAddEventId, "Each quest should appear only once");
			Assert.IsTrue(newQuestEventDefinition.HasTag("special=quest"), "added quests should have a definition with the right tag");
			Assert.IsFalse(GameState.CurrentRunState.IsLastSectorOfChapter, "quests should not be added during the last sector");
			
			if (shouldAddEventId) {
				questsInProgress.Add(_newQuestEventId);
			}
		}

		/// <summary>
		/// Picks a random shop matching the "shop" tag filter. When a type repeats in the recent
		/// history, all recently seen types are excluded so the player is shown something new. The
		/// chosen type is then recorded.
		/// </summary>
		public Shop GetNextShop(SeededRandomizer _randomizer) {
			const int MAX_SHOP_APPEAR_BEFORE_DEDUP = 4;
			
			TagFilter shopFilter = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters,"shop").Filter;
			
			//we remove past memory of appearance to prevent from extremely long queue
			while (lastShopsSeen.Count > MAX_SHOP_APPEAR_BEFORE_DEDUP - 1) {
				lastShopsSeen.RemoveAt(0);
			}

			//we search for the last duplicate shop in the list
			string duplicateShop = null;
			// Finds the first position whose type already appears earlier in the list. For
			// [A,B,A], A is found at i=2; for [A,B,C] nothing is found and no exclusion is added.
			for (int i = 0; i < lastShopsSeen.Count; i++) {
				string shop = lastShopsSeen[i];
				if (lastShopsSeen.IndexOf(shop) < i) {
					duplicateShop = shop;
					break;
				}
			}
			
			// For [A,B,A] the filter becomes shop AND !type=A, and the loop adds !type=B, skipping
			// A which is already excluded. Neither recent type can be picked.
			if (duplicateShop != null) {
				shopFilter = new TagFilterOperator(TagFilterOperatorType.And, shopFilter, "!type="+duplicateShop);
				for (int i = 0; i < lastShopsSeen.Count; i++) {
					string shop = lastShopsSeen[i];
					if (shop != duplicateShop) (shopFilter as TagFilterOperator).AddFilter("!type="+shop, 1);
				}
			}
			
			Shop generatedShop = GameConfig.GetDefinitionFromFilter<Shop>(DatabaseType.Shops,shopFilter,_randomizer);
			// Recording the pick lets the next call detect repeats; the trim at the top of the
			// next call keeps the list short.
			lastShopsSeen.Add(generatedShop.Type);
			return generatedShop;
		}

		public void CleanQuests() {
			questsInProgress.Clear();
		}

		/// <summary>
		/// Builds the first sector graph. Anything that reads CurrentSectorNavigationModel, such as
		/// ResetPlayerPosition or ToSerializableData, needs this or NextSector to have run.
		/// </summary>
		public void Initialize() {
			BuildNewSectorGraph();
		}
		
		public enum GameOverType {
			victory, defeat, restart, returnToMenu
		}
		
		public static string GetWeaponQualityDropFilterId(int _sectorNumber) {
			return GetEquipableDropFilter(_sectorNumber, "weapon");
		}
		public static string GetAuxSysQualityDropFilterId(int _sectorNumber) {
			return GetEquipableDropFilter(_sectorNumber, "auxsys");
		}
		public static string GetSquadronQualityDropFilterId(int _sectorNumber) {
			return GetEquipableDropFilter(_sectorNumber, "squadron");
		}

		/// <summary>
		/// The sector is clamped to at least 1: (0, "weapon") gives "drop-weapon-sector-1" and (3,
		/// "squadron") gives "drop-squadron-sector-3". The result is used as a TagFilterDefinition
		/// id.
		/// </summary>
		public static string GetEquipableDropFilter(int _sectorNumber, string _dropType) {
			return String.Format("drop-{0}-sector-{1}", _dropType, Mathf.Max(1, _sectorNumber));
		}

		/// <summary>
		/// Same lower clamp: sector 0 and sector 1 both give "fight-outcome-sector-1".
		/// </summary>
		public static string GetFightOutcomeId(int _sectorNumber) {
			return String.Format("fight-outcome-sector-{0}", Mathf.Max(1, _sectorNumber));
		}

		public static string GetSurrenderOutcomeId(int _sectorNumber) {
			return String.Format("fight-surrender-outcome-sector-{0}", Mathf.Max(1, _sectorNumber));
		}

		/// <summary>
		/// Chapter 6, sector 3 returns a fixed boss by the kill count: 0 gives boss-1, 1 gives
		/// boss-2, and anything else, including negatives, gives boss-3. Every other case builds a
		/// tag expression. For example, sector 3 with faction F gives "boss &amp;&amp; sector=3
		/// &amp;&amp; faction=F &amp;&amp; !special". The string converts implicitly to TagFilter.
		/// </summary>
		public static TagFilter GetBossFilter(int _chapterNumber, int _sectorNumber, int _sector4BossKilled) {
			FactionName mainFaction = Configuration.GetMainFaction(_chapterNumber, _sectorNumber);
			if (_chapterNumber == 6 && _sectorNumber == 3) {
				switch (_sector4BossKilled) {
					case 0:
						return "#sector-3-chapter-6-boss-1";
					case 1:
						return "#sector-3-chapter-6-boss-2";
					default:
						return "#sector-3-chapter-6-boss-3";
				}
			}
			return String.Format("boss && sector={0} && faction={1} && !special", Mathf.Max(1, _sectorNumber), mainFaction);
		}

		/// <summary>
		/// Puts the player back on the current graph's root system and its sun.
		/// </summary>
		public void ResetPlayerPosition(bool _setCurrentPOI = true) {
			playerState.ChangeCurrentSystem(currentSectorNavigationModel.Graph.RootSystem);
			playerState.ChangeCurrentPOI(currentSectorNavigationModel.Graph.RootSystem.Sun);
		}

		/// <summary>
		/// Pass -1 to advance by one; any other value jumps straight to that sector.
		/// </summary>
		public void NextSector(int _targetSectorNumber = -1) {
			if (_targetSectorNumber != -1) sectorNumber = _targetSectorNumber;
			else ++sectorNumber;

			// Entering sector 2, by increment or by jump, clears the save's starting officer
			// roster and updates special-officer growth for the battleship's initial special
			// officer.
			if (sectorNumber == 2) {
				GameState.CurrentSaveState.OfficerStartingRoster.Clear();
				GameState.CurrentSaveState.UpdateSpecialOfficerGrowth(PlayerState.Battleship.initialSpecialOfficerId);
			}
			
			// Derives a new sector randomizer before the graph is built, so the new map comes from
			// it.
			currentSectorRandomizer = currentRunRandomizer.CreateChild(seed: -1);

			// Confined mode keeps the existing graph and player state and raises no event, so the
			// line below reuses the old root system.
			if (!RootScene.GameInConfinedMode) {
				GameState.PlayerState.ResetForNewSector();
				BuildNewSectorGraph();
				OnSectorChanged?.Invoke();
			}

			playerState.ChangeCurrentSystem(currentSectorNavigationModel.Graph.RootSystem);
		}
		
		/// <summary>
		/// The aspect ratio is capped at 16:9. At 1920x1080 the result is about (17.78, 10);
		/// 2560x1080 is capped to the same value; 1024x768 gives about (13.33, 10).
		/// </summary>
		public static Vector2 ComputeGraphZone() {
			float pair = Screen.width / (float) Screen.height;
			pair = Mathf.Min(16f / 9f, pair);
			var _config = GameConfig.Configuration.NavigationConfiguration;
			return new Vector2(RunState.DEFAULT_GRAPHZONE_SIZE * pair, RunState.DEFAULT_GRAPHZONE_SIZE);
		}
		
		/// <summary>
		/// The origin moves to the left and bottom padding, and the size shrinks by the total
		/// horizontal and vertical padding.
		/// </summary>
		public static Rect ComputeGraphZonePaddingRemoved() {
			var _config = GameConfig.Configuration.NavigationConfiguration;
			var rect = ComputeGraphZone();
			return new Rect(
				_config.mapPadding.left, _config.mapPadding.bottom,
				rect.x - _config.mapPadding.Horizontal, rect.y - _config.mapPadding.Vertical
			);
		}

		/// <summary>
		/// A fixed map seed gives the same map regardless of the run. Otherwise the map comes from
		/// a child of the sector randomizer, so a saved sector seed reproduces the choices.
		/// </summary>
		public void BuildNewSectorGraph() {
			var _config = GameConfig.Configuration.NavigationConfiguration;

			SeededRandomizer _randomizer;
			if (_config.HasFixedMapSeed) _randomizer = new SeededRandomizer(_config.fixedMapSeed, 0);
			else                        _randomizer = currentSectorRandomizer.CreateChild(seed: -1);
			
			// Graph generation uses only the padded-in size of the zone.
			var _zone = RunState.ComputeGraphZonePaddingRemoved().size;
			var graph = new NavigationGraph(_config, _zone, _randomizer);
			SetSectorGraph(graph);
			
			RefreshPremisesStoryState();
		}
		
		/// <summary>
		/// Wraps the graph in a fresh model and drops the previous sector's model.
		/// </summary>
		public void SetSectorGraph(NavigationGraph _graph) {
			currentSectorNavigationModel = new NavigationModel(_graph);
		}
		
		/// <summary>
		/// Does nothing in confined mode; _fromSave is passed through to the graph.
		/// </summary>
		public void RefreshPremisesStoryState(bool _fromSave = false) {
			if (!RootScene.GameInConfinedMode) {
				currentSectorNavigationModel.Graph.RefreshPremisesStoryState(_fromSave);
			}
		}
		
		/// <summary>
		/// Builds a one-item outcome and applies it through GameState.CurrentRunState rather than
		/// through this instance.
		/// </summary>
		public void CreateSimpleOutcomeAndApply(OutcomeContext _outcomeContext, OutcomeItemType _outcomeItemType, int amount) {
			OutcomeResult outcome = new OutcomeResult(_outcomeContext);
			outcome.Add(new OutcomeItem(_outcomeItemType, amount));
			GameState.CurrentRunState.ApplyOutcome(outcome);
		}
		
		/// <summary>
		/// The order is: listener events, then scrap, commandos and fuel, then generated items by
		/// type, then damage, healing and alert changes, and finally analytics.
		/// </summary>
		public void ApplyOutcome(OutcomeResult _outcomeResult) {
			if (OnResourcesGenerated != null && _outcomeResult.HasResources) {
				OnResourcesGenerated(_outcomeResult);
			}
			if (OnFightGenerated != null && _outcomeResult.HasGeneratedFight) {
				OnFightGenerated(_outcomeResult.GeneratedFight.Value.GetFightData());
			}
			if (OnEventGenerated != null && _outcomeResult.HasGeneratedEvent) {
				OnEventGenerated(_outcomeResult.GeneratedEventId);
			}
			if (OnInventoryGenerated != null && _outcomeResult.HasInventory) {
				OnInventoryGenerated(_outcomeResult);
			}
			
			// Stolen scrap is added to the plain scrap amount in one change.
			GameState.PlayerState.ChangeScrap(_outcomeResult.ScrapAmount + _outcomeResult.GetAmount(OutcomeItemType.ScrapStolen));
			GameState.PlayerState.ChangeCommandos(_outcomeResult.CommandosAmount);
			GameState.PlayerState.ChangeFuel(_outcomeResult.FuelAmount);

			// For each officer: add it to the battleship and count it if it is second tier. On
			// first acquisition of an unlockable officer, record the unlock with a UTC time and
			// add special-officer growth. Grant its achievement if it names one.
			if (_outcomeResult.HasGeneratedOfficer) {
				for(int i = 0 ; i < _outcomeResult.GetAmount(OutcomeItemType.Officer) ; i++) {
					OfficerDefinition newOfficerDef = _outcomeResult.GetNth(OutcomeItemType.Officer,i).Value.Definition as OfficerDefinition;

					PlayerBattleship.AddOfficerState(newOfficerDef);
					if (newOfficerDef.IsSecondTier) {
						tier2OfficerGotCount++;
					}

					if (newOfficerDef.IsUnlockable && !GameState.CurrentSaveState.UnlocksModel.IsUnlocked(newOfficerDef.UnlockKey)) {
						GameState.CurrentSaveState.UnlocksModel.AddUnlocked(newOfficerDef.UnlockKey, DateTime.UtcNow);
						GameState.CurrentSaveState.AddSpecialOfficerGrowthIfNeeded(newOfficerDef.UnlockKey);
						Assert.IsTrue(GameState.CurrentSaveState.UnlocksModel.IsUnlockable(newOfficerDef.UnlockKey), "Officer unlock key \"" + newOfficerDef.UnlockKey + "\" is not unlockable !");
					}
					
					if (!string.IsNullOrEmpty(newOfficerDef.AchievementId)) {
						var model = GameState.CurrentSaveState.AchievementsModel;
						model.Achieve(newOfficerDef.AchievementId);
					}
				}
			}
			if (_outcomeResult.HasGeneratedSquadron) {
				for(int i = 0 ; i < _outcomeResult.GetAmount(OutcomeItemType.Squadron) ; i++) {
					SquadronDefinition newSquadDef = _outcomeResult.GetNth(OutcomeItemType.Squadron,i).Value.Definition as SquadronDefinition;
					PlayerBattleship.AddSquadronState(newSquadDef);
				}
			}
			if (_outcomeResult.HasGeneratedWeapon) {
				for(int i = 0 ; i < _outcomeResult.GetAmount(OutcomeItemType.BattleshipWeapon) ; i++) {
					PlayerBattleship.AddBattleshipWeaponState(_outcomeResult.GetNth(OutcomeItemType.BattleshipWeapon,i).Value.Definition.Id);
				}
			}
			if (_outcomeResult.HasAuxiliarySystems) {
				for(int i = 0 ; i < _outcomeResult.GetAmount(OutcomeItemType.AuxiliarySystem) ; i++) {
					// Each auxiliary system is added as its own single-element array.
					PlayerBattleship.AddAuxiliarySystems(new[] { _outcomeResult.GetNth(OutcomeItemType.AuxiliarySystem, i).Value.Definition.Id });
				}
			}
			// Each upgrade item carries its own amount. additionalInformation is parsed
			// case-insensitively as an UpgradeType; an invalid name fails the assertion and that
			// item is skipped.
			if (_outcomeResult.HasUpgrade) {
				for(int i = 0 ; i < _outcomeResult.GetItemCount(OutcomeItemType.Upgrade) ; i++) {
					OutcomeItem item = _outcomeResult.GetNth(OutcomeItemType.Upgrade, i).Value;
					if (Enum.TryParse( item.additionalInformation , true , out UpgradeType type) ) {
						PlayerBattleship.UpgradeModel.ApplyMultipleUpgradesOfType(type , item.amount);
					} else {
						string message = item.additionalInformation + " is not a valid upgrade type. Change the outcome 'additionnal information' field with a value from the UpgradeType enum";
						Assert.IsTrue(false , message);
					}
				}
			}
			// A positive amount repairs that many hull parts. Zero or a negative amount takes the
			// else branch, which destroys |amount| parts and checks the battleship is alive before
			// each destruction. A value of 0 loops zero times.
			if (_outcomeResult.HasHullChange) {
				int hullChangeAmount = _outcomeResult.GetAmount(OutcomeItemType.HullChange);
				if (hullChangeAmount > 0) {
					for (int i = 0; i < hullChangeAmount; i++) {
						PlayerBattleship.BattleshipLife.RepairHullPart();
					}
				} else {
					for (int i = 0; i < -hullChangeAmount; i++) {
						if (PlayerBattleship.BattleshipLife.IsAlive()) {
							PlayerBattleship.BattleshipLife.DestroyHullPart();
						}
					}
				}
			}
			// additionalInformation holds the officer seed as a decimal string, as
			// GetPostFightResults writes it. The officer is found by definition id plus seed, and
			// Int32.Parse throws on non-numeric text. The kill and heal blocks below follow the
			// same rule.
			if (_outcomeResult.WillHurtOfficers) {
				for (int i = 0; i < _outcomeResult.GetAmount(OutcomeItemType.HurtOfficer); ++i) {
					var item = _outcomeResult.GetNth(OutcomeItemType.HurtOfficer, i).Value;
					var seed = Int32.Parse(item.additionalInformation);
					PlayerBattleship.GetOfficer(item.Definition.Id, seed).Hurt();
				}
			}
			if (_outcomeResult.WillKillOfficers) {
				for (int i = 0; i < _outcomeResult.GetAmount(OutcomeItemType.KillOfficer); ++i) {
					var item = _outcomeResult.GetNth(OutcomeItemType.KillOfficer, i).Value;
					var seed = Int32.Parse(item.additionalInformation);
					PlayerBattleship.GetOfficer(item.Definition.Id, seed).Die();
				}
			}
			if (_outcomeResult.WillHealOfficers) {
				for (int i = 0; i < _outcomeResult.GetAmount(OutcomeItemType.HealOfficer); ++i) {
					var item = _outcomeResult.GetNth(OutcomeItemType.HealOfficer, i).Value;
					var seed = Int32.Parse(item.additionalInformation);
					PlayerBattleship.GetOfficer(item.Definition.Id, seed).Heal();
				}
			}
			// Here additionalInformation holds an index into the battleship's Squadrons list, as
			// GetPostFightResults writes it. The index must be in range. Healing below uses the
			// same encoding.
			if (_outcomeResult.WillWreckSquadrons) {
				for (int i = 0; i < _outcomeResult.GetAmount(OutcomeItemType.WreckSquadron); ++i) {
					var index = Int32.Parse(_outcomeResult.GetNth(OutcomeItemType.WreckSquadron, i).Value.additionalInformation);
					PlayerBattleship.Squadrons[index].Wreck();
				}
			}
			if (_outcomeResult.WillHealSquadrons) {
				for (int i = 0; i < _outcomeResult.GetAmount(OutcomeItemType.HealSquadron); ++i) {
					var index = Int32.Parse(_outcomeResult.GetNth(OutcomeItemType.HealSquadron, i).Value.additionalInformation);
					PlayerBattleship.Squadrons[index].UnWreck();
				}
			}
			
			// Alert changes accumulate and mark the alert as unseen.
			if (_outcomeResult.WillChangeAlert) {
				alertChangesRegistered += _outcomeResult.AlertChangeAmount;
				GameState.CurrentRunState.alertChangesSeen = false;
			}

			AnalyticsHelper.OutcomeResult(_outcomeResult);
		}

		/// <summary>
		/// The quality filter for the current sector is ANDed with the named source filter. With
		/// _betterDrop the next sector's quality is used: sector 2 becomes "drop-weapon-sector-3".
		/// No match fails the assertion and returns null.
		/// </summary>
		public BattleshipWeaponDefinition GetWeaponDefinitionFromFilterId(string _filterId, SeededRandomizer _randomizer, UnityEngine.Object _source = null, bool _betterDrop = false) {
			int sector = SectorNumber;
			if (_betterDrop) sector++;
			
			string qualityFilterId = GetWeaponQualityDropFilterId(sector);
			TagFilterDefinition weaponQualityFilterDef = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, qualityFilterId);
			TagFilterDefinition sourceFilterDefinition = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _filterId);
			TagFilter finalSourceFilter = TagFilter.And(weaponQualityFilterDef.Filter, sourceFilterDefinition.Filter);
			BattleshipWeaponDefinition _def = GameConfig.GetDatabase<BattleshipWeaponDatabase>(DatabaseType.BattleshipWeapons, _source).GetDefinitionFromFilter(_randomizer, finalSourceFilter);
			Assert.IsNotNull(_def, "Unable to find weapon definition from filter " + finalSourceFilter);
			return _def;
		}
		
		/// <summary>
		/// Uses only the named source filter, with no sector quality part.
		/// </summary>
		public BattlegroundDefinition GetBattlegroundDefinitionFromFilterId(string _filterId, SeededRandomizer _randomizer, UnityEngine.Object _source = null) {
			TagFilterDefinition sourceFilterDefinition = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _filterId);
			BattlegroundDefinition _def = GameConfig.GetDatabase<BattlegroundDatabase>(DatabaseType.Battlegrounds, _source).GetDefinitionFromFilter(_randomizer, sourceFilterDefinition.Filter);
			Assert.IsNotNull(_def, "Unable to find weapon definition from filter " + sourceFilterDefinition.Filter);
			return _def;
		}

		/// <summary>
		/// Same pattern as the weapon lookup, using the squadron quality filter for the sector or
		/// the next one.
		/// </summary>
		public SquadronDefinition GetSquadronDefinitionFromFilterId(string _filterId, SeededRandomizer _randomizer, UnityEngine.Object _source = null, bool _betterDrop = false) {
			int sector = SectorNumber;
			if (_betterDrop) sector++;
			
			string qualityFilterId = GetSquadronQualityDropFilterId(sector);
			TagFilterDefinition squadQualityFilterDef = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, qualityFilterId);
			TagFilterDefinition sourceFilterDefinition = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _filterId);
			TagFilter finalSourceFilter = TagFilter.And(squadQualityFilterDef.Filter, sourceFilterDefinition.Filter);
			SquadronDefinition _def = GameConfig.GetDatabase<Fight.SquadronDatabase>(DatabaseType.Squadrons, _source).GetDefinitionFromFilter(_randomizer, finalSourceFilter);
			Assert.IsNotNull(_def, "Unable to find squadron definition from filter " + finalSourceFilter);
			return _def;
		}

		/// <summary>
		/// Same pattern again, using the auxiliary-system quality filter.
		/// </summary>
		public AuxiliarySystemDefinition GetAuxiliarySystemDefinitionFromFilterId(string _filterId, SeededRandomizer _randomizer, UnityEngine.Object _source = null, bool _betterDrop = false) {
			int sector = SectorNumber;
			if (_betterDrop) sector++;
			
			string qualityFilterId = GetAuxSysQualityDropFilterId(sector);
			TagFilterDefinition auxSysQualityFilterDef = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, qualityFilterId);
			TagFilterDefinition sourceFilterDefinition = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _filterId);
			TagFilter finalSourceFilter = TagFilter.And(auxSysQualityFilterDef.Filter, sourceFilterDefinition.Filter);
			AuxiliarySystemDefinition _def = GameConfig.GetDatabase<AuxiliarySystemDatabase>(DatabaseType.AuxiliarySystems, _source).GetDefinitionFromFilter(_randomizer, finalSourceFilter);
			Assert.IsNotNull(_def, "Unable to find auxiliary definition from filter " + finalSourceFilter);
			return _def;
		}

		/// <summary>
		/// Resolves the named filter definition and delegates to the filter overload.
		/// </summary>
		public OfficerDefinition GetOfficerDefinitionFromFilterId(string _filterId, SeededRandomizer _randomizer, UnityEngine.Object _source) {
			var sourceFilterDefinition = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _filterId);
			return GetOfficerDefinitionFromFilter(sourceFilterDefinition.Filter, _randomizer, _source);
		}
		
		/// <summary>
		/// The caller's filter is ANDed with the exclusion filter. Customization allows only
		/// unlocked officers; otherwise unlocked officers are forbidden. The pick is recorded as an
		/// exclusion unless the officer is procedural.
		/// </summary>
		public OfficerDefinition GetOfficerDefinitionFromFilter(TagFilter _filter, SeededRandomizer _randomizer, UnityEngine.Object _source, bool _fromCustomization = false) {
			TagFilter finalFilter = TagFilter.And(ExistingOfficerFilter, _filter);
			OfficerDatabase officerDatabase = GameConfig.GetDatabase<OfficerDatabase>(DatabaseType.Officers, _source);
			if (_fromCustomization) {
				finalFilter = GameState.CurrentSaveState.AllowOnlyUnlockedOfficer(finalFilter);
			}
			else {
				finalFilter = GameState.CurrentSaveState.ForbidUnlockedOfficer(finalFilter);
				// Tier 2 is excluded in sector 1 or lower, and again once one second-tier officer
				// has been gained this run. The clause is appended to the filter text.
				if (SectorNumber <= 1 || tier2OfficerGotCount >= 1) {
					finalFilter = finalFilter + " && !tier=2";
				}
			}
			OfficerDefinition officerDefinition = officerDatabase.GetDefinitionFromFilter(_randomizer, finalFilter);
			Assert.IsNotNull(officerDefinition, "Unable to find officer definition from filter " + finalFilter + " in database " + officerDatabase);
			// If nothing matches, all exclusions are reset and the pick is retried with only the
			// caller's filter. This drops the unlock and tier rules and forgets earlier offers.
			if (officerDefinition == null) {
				ResetOfficerFilter();
				finalFilter = TagFilter.And(ExistingOfficerFilter, _filter);
				officerDefinition = officerDatabase.GetDefinitionFromFilter(_randomizer, finalFilter);
			}
			if (!officerDefinition.IsProcedural()) {
				ExistingOfficerFilter.AddFilter("!#" + officerDefinition.Id, 1f);
			}
			
			return officerDefinition;
		}

		/// <summary>
		/// Excludes each non-procedural officer on the given battleship. SetBattleShip and
		/// CreateFromData call this so starting or loaded crew are never offered again.
		/// </summary>
		public void UpdateOfficerFilterFromBattleship(BattleshipState _battleship) {
			foreach (OfficerState os in _battleship.Officers) {
				if(!os.GetDefinition().IsProcedural()) ExistingOfficerFilter.AddFilter("!#" + os.Id, 1f);
			}
		}
		
		/// <summary>
		/// An AND operator with nothing in it, so no officer is excluded.
		/// </summary>
		public void ResetOfficerFilter() {
			existingOfficerFilter = new TagFilterOperator(null, TagFilterOperatorType.And, null);
		}
		
		/// <summary>
		/// Picks one outcome definition matching the filter with the given randomizer, then
		/// computes its result for the context.
		/// </summary>
		public OutcomeResult GetOutcomeResultFromFilter(TagFilter _filter, SeededRandomizer _randomizer, OutcomeContext _outcomeContext, UnityEngine.Object _source = null) {
			OutcomeDefinition outcomeDefinition = GameConfig.GetDefinitionFromFilter<OutcomeDefinition>(DatabaseType.Outcomes, _filter, _randomizer);
			return outcomeDefinition.ComputeResult(_randomizer, _outcomeContext);
		}

		public FightDefinition GetFightDefinitionFromFilter(TagFilter _filter, SeededRandomizer _randomizer, UnityEngine.Object _source = null, int _difficultyModifier = 0) {
			TagFilter finalFilter;
			FightDefinition fightDef;
			
			if (!RootScene.GameInConfinedMode) {
				// Checked in priority order: the boss at the Exit system, then the first two
				// fights won in the save, then the hostile alert, then the normal sector
				// difficulty.
				if (GameState.PlayerState.CurrentSystem.Type == SystemType.Exit) {
					finalFilter = GetBossFilter(ChapterNumber, sectorNumber, sector4BossKilledCount);
				}
				else if(GameState.CurrentSaveState.fightWonCount == 0) {
					finalFilter = "#tier-0-1";
				}
				else if(GameState.CurrentSaveState.fightWonCount == 1) {
					finalFilter = "#tier-0-2";
				}
				else if(GameState.CurrentRunState.playerState.CurrentSystem.AlertLevel == NavigationAlertLevel.Hostile) {
					var fightDifficultyId = this.BuildDifficultyFilterId(_difficultyModifier + 1);
					var difficultyPartFilterDef = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, fightDifficultyId);
					var difficultyPartFilter = difficultyPartFilterDef.Filter;
					finalFilter = TagFilter.And(difficultyPartFilter, _filter);
				}
				else {
					var fightDifficultyId = this.BuildDifficultyFilterId(_difficultyModifier);
					var difficultyPartFilterDef = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, fightDifficultyId);
					var difficultyPartFilter = difficultyPartFilterDef.Filter;
					finalFilter = TagFilter.And(difficultyPartFilter, _filter);
				}
				
				Debug.Log("filter found: "+finalFilter);
			} else {
				finalFilter = _filter;
			}

			fightDef = GameConfig.GetDatabase<GenericDatabase<FightDefinition>>(DatabaseType.FightConfigurations,_source).GetDefinitionFromFilter(_randomizer, finalFilter);
			Assert.IsNotNull(fightDef, "Picked fight definition is null for filter "+finalFilter);

			Debug.Log("Filter used for fight: "+finalFilter +" "+ IsInSectorFirstPart() + " "+ playerState.totalSectorDifferentPoiVisited);
			return fightDef;
		}

		/// <summary>
		/// At the Exit system the fixed "sector-reward-N" outcome is used without scaling.
		/// Elsewhere the outcome is drawn from the sector's fight outcome filter and then scaled by
		/// sector.
		/// </summary>
		public OutcomeResult GetFightOutcomeResult(SeededRandomizer _randomizer, UnityEngine.Object _source = null) {
			OutcomeResult outcome;
			if (GameState.PlayerState.CurrentSystem.Type == SystemType.Exit) {
				outcome = GameConfig.GetDefinition<OutcomeDefinition>(DatabaseType.Outcomes, "sector-reward-" + GameState.CurrentRunState.SectorNumber).ComputeResult(_randomizer, OutcomeContext.FightVictory);
			}
			else {
				OutcomeDefinition outcomeDef = GameConfig.GetDefinitionFromFilterId<OutcomeDefinition>(DatabaseType.Outcomes, OutcomeFilterId, _randomizer);
				outcome = GetAdaptedOutcomeForCurrentSector(outcomeDef.ComputeResult(_randomizer, OutcomeContext.FightVictory));
			}
			return outcome;
		}
		
		/// <summary>
		/// The surrender reward is computed with the FightVictory context and scaled the same way.
		/// </summary>
		public OutcomeResult GetSurrenderOutcomeResult(SeededRandomizer _randomizer, UnityEngine.Object _source = null) {
			OutcomeDefinition outcomeDef = GameConfig.GetDefinitionFromFilterId<OutcomeDefinition>(DatabaseType.Outcomes, SurrenderOutcomeFilterId, _randomizer);
			return GetAdaptedOutcomeForCurrentSector(outcomeDef.ComputeResult(_randomizer, OutcomeContext.FightVictory));
		}

		/// <summary>
		/// Scrap is multiplied by 1 + f*(sector-1). Fuel and commando rewards stay as they are but
		/// add their scrap value times that factor. With f=0.1 in sector 3, 50 scrap becomes 60,
		/// and fuel worth 25 adds 5 more, giving 65. Sector 1 changes nothing.
		/// </summary>
		private OutcomeResult GetAdaptedOutcomeForCurrentSector(OutcomeResult _result) {
			float adapteduFactor = GameConfig.Configuration.FightConfiguration.AdditionalRewardFactorBySector * (SectorNumber - 1);
			float multFactor = 1 + (adapteduFactor);

			if (_result.ScrapAmount > 0) {
				_result.SetAmount(OutcomeItemType.Scrap, Mathf.RoundToInt((_result.ScrapAmount * multFactor)));
			}
			if (_result.FuelAmount > 0 && adapteduFactor > 0) {
				int value = _result.GetFirst(OutcomeItemType.Fuel).Value.EquivalentScrapValue();
				_result.SetAmount(OutcomeItemType.Scrap, Mathf.RoundToInt((_result.ScrapAmount + value * adapteduFactor)));
			}
			if (_result.CommandosAmount > 0 && adapteduFactor > 0) {
				int value = _result.GetFirst(OutcomeItemType.Commando).Value.EquivalentScrapValue();
				_result.SetAmount(OutcomeItemType.Scrap, Mathf.RoundToInt((_result.ScrapAmount + value * adapteduFactor)));
			}

			return _result;
		}

		/// <summary>
		/// Uses the current sector and whether enough distinct points of interest have been
		/// visited.
		/// </summary>
		public string BuildDifficultyFilterId(int _difficultyAdjustment = 0) {
			return BuildDifficultyFilterId(sectorNumber, IsInSectorFirstPart(), _difficultyAdjustment);
		}

		public static string BuildDifficultyFilterId(
			int _sectorNumber,
			bool _isSectorFirstPart,
			int _difficultyAdjustment = 0
		) {
			const int CHAPTERS_PER_SECTOR = 2;

			// Each sector has two steps, and the second part of a sector adds one. Sector 2, first
			// part: 4 gives "fight-sector-2-0"; second part: 5 gives "fight-sector-2-1"; with
			// adjustment +1: 6 gives "fight-sector-3-0".
			var overallSectorNumber = _sectorNumber * CHAPTERS_PER_SECTOR;
			var chapterSectorAdjustment = _isSectorFirstPart ? 0 : 1;
			var overallChapterNumber = overallSectorNumber + chapterSectorAdjustment + _difficultyAdjustment;
			var sectorNumber = Mathf.FloorToInt(overallChapterNumber / 2);
			var chapterNumber = overallChapterNumber % 2 == 0 ? "0" : "1";

			// Above the maximum, the result stays at the last sector's harder step, "1".
			if (sectorNumber > GameConfig.Configuration.MaxSectorNumberForAllPlayMode) {
				sectorNumber = GameConfig.Configuration.MaxSectorNumberForAllPlayMode;
				chapterNumber = "1";
			}

			// The lower bound maps sector 0 or below to 1; for example sector 0 in the first part
			// gives "fight-sector-1-0".
			var boundedSectorNumber = Mathf.Clamp(sectorNumber, 1, GameConfig.Configuration.MaxSectorNumberForAllPlayMode);

			return String.Format("fight-sector-{0}-{1}", boundedSectorNumber, chapterNumber);
		}

		/// <summary>
		/// The first part lasts until the count of distinct points of interest visited in this
		/// sector reaches the configured threshold.
		/// </summary>
		public bool IsInSectorFirstPart() {
			return playerState.totalSectorDifferentPoiVisited < GameConfig.Configuration.FightConfiguration.VisitedSectorPOIForDifficultyIncrease;
		}

		/// <summary>
		/// Creates the battleship with the run randomizer, adds the chosen officers, and then
		/// excludes them from later random officer picks.
		/// </summary>
		public void SetBattleShip(string _battleshipId, List<OfficerDefinition> _officers) {
			BattleshipDefinition battleshipDefinition = GameConfig.GetDefinition<BattleshipDefinition>(DatabaseType.Battleships, _battleshipId);
			GameState.PlayerState.CreateInitialPlayerBattleship(battleshipDefinition, GameState.CurrentRunState.currentRunRandomizer);
			PlayerBattleship.AddOfficers(_officers);
			UpdateOfficerFilterFromBattleship(PlayerBattleship);
		}
		
		/// <summary>
		/// Must be called before the fight so GetPostFightResults has a baseline.
		/// </summary>
		public void SavePreFightState() {
			preFightState = ToSerializableData();
		}
		
		/// <summary>
		/// Compares the snapshot with the current state and returns only losses: wrecked squadrons,
		/// injured or dead officers, and lost hull bars. The item formats match what ApplyOutcome
		/// parses.
		/// </summary>
		public OutcomeResult GetPostFightResults(){
			SerializableRunState postFightState = ToSerializableData();

			OutcomeResult outcomeResult;
			outcomeResult = new OutcomeResult();
			//test squadrons
			for( int i = 0 ; i < preFightState.squadrons.Count ; i++ ){
				SerializableSquadronState preFightSquadron = preFightState.squadrons[i];
				SerializableSquadronState postFightSquadron = postFightState.squadrons[i];

				bool sameSeed = postFightSquadron.seed == preFightSquadron.seed;
				bool sameKey  = postFightSquadron.squadronKey == preFightSquadron.squadronKey;
				bool becameWrecked = postFightSquadron.isWrecked && !preFightSquadron.isWrecked;
				if(sameSeed && sameKey && becameWrecked ){
					OutcomeItem squadronWreckingItem = new OutcomeItem( OutcomeItemType.WreckSquadron , 1 , postFightSquadron.squadronKey , i.ToString() );
					outcomeResult.Add(squadronWreckingItem);
				}
			}

			//test officers
			for( int i = 0 ; i < preFightState.officers.Count ; i++ ){
				SerializableOfficerState preFightOfficer = preFightState.officers[i];
				bool officerFound = false;
				foreach (SerializableOfficerState postFightOfficer in postFightState.officers) {
					bool sameKey  = postFightOfficer.officerKey == preFightOfficer.officerKey;
					bool sameSeed = postFightOfficer.seed == preFightOfficer.seed;
					if (sameKey && sameSeed){
						bool officerBecameInjure = !(preFightOfficer.isInjured) && (postFightOfficer.isInjured);
						officerFound = true;
						if (officerBecameInjure) {
							OutcomeItem injuryItem = new OutcomeItem( OutcomeItemType.HurtOfficer , 1 , preFightOfficer.officerKey , preFightOfficer.seed.ToString() );
							outcomeResult.Add(injuryItem);
						}
						break;
					}
				}
				
				if (!officerFound) {
					OutcomeItem deathItem = new OutcomeItem( OutcomeItemType.KillOfficer , 1 , preFightOfficer.officerKey , preFightOfficer.seed.ToString() );
					outcomeResult.Add(deathItem);
				}
			}

			//test hulls
			int hullPartLostCount = postFightState.hullBarLost - preFightState.hullBarLost;
			if (hullPartLostCount > 0) {
				for( int i = 0 ; i < hullPartLostCount ; i++ ){
					OutcomeItem hullLossItem = new OutcomeItem( OutcomeItemType.HullChange , -1 , null , null );
					outcomeResult.Add(hullLossItem);
				}
			}

			
			return outcomeResult;
		}
		
		/// <summary>
		/// Also writes the difficulty to the save and resets scrap to the starting scrap of
		/// CurrentDifficultyConfiguration. That configuration honours the override, and the reset
		/// replaces any scrap already held.
		/// </summary>
		public void SetDifficulty(Difficulty _difficulty) {
			this.difficulty = _difficulty;
			GameState.CurrentSaveState.SetDifficulty(this.difficulty);
			this.playerState.SetScrap(this.CurrentDifficultyConfiguration.StartingScrap);
		}
		
		/// <summary>
		/// The save keeps the highest chapter reached: with the save at 3, setting 2 leaves the
		/// save at 3 and the run at 2.
		/// </summary>
		public void SetChapterNumber(int _number) {
			chapterNumber = _number;
			GameState.CurrentSaveState.ChapterNumber = Mathf.Max(GameState.CurrentSaveState.ChapterNumber, _number);
		}
		
		/// <summary>
		/// The constructor first uses GameState.CurrentChapterNumber, which also updates the save's
		/// maximum. The saved chapter is written directly at the end, bypassing SetChapterNumber.
		/// The player state is built after the run fields because it receives this run state, and
		/// the officer exclusions are then extended from the restored battleship.
		/// </summary>
		public static RunState CreateFromData(SerializableRunState _serializableRunState) {
			var _runRandomizer = _serializableRunState.runRandomizer.ToSeededRandomizer();
			var _sectorRandomizer = _serializableRunState.sectorRandomizer.ToSeededRandomizer();
			var	_runState = new RunState(_runRandomizer, GameState.CurrentChapterNumber, _sectorRandomizer);
			_runState.sectorNumber = _serializableRunState.sectorNumber;
			_runState.currentSectorNavigationModel = NavigationModel.CreateFromData(_serializableRunState.sectorNavigationModel, RunState.ComputeGraphZonePaddingRemoved().size);
			_runState.alertChangesRegistered = _serializableRunState.alertChangesRegistered;
			_runState.difficulty = _serializableRunState.difficulty;
			_runState.eventCountSinceLastNegativeEvent = _serializableRunState.eventCountSinceLastNegativeEvent;
			_runState.anomalyEventCountSinceLastNegativeEvent = _serializableRunState.anomalyEventCountSinceLastNegativeEvent;
			// The exclusion filter is rebuilt from its saved string form.
			_runState.existingOfficerFilter = new TagFilterOperator( TagFilterOperatorType.And , _serializableRunState.existingOfficerFilter);
			_runState.tier2OfficerGotCount = _serializableRunState.tier2OfficerGotCount;
			_runState.LoadQuestsInProgress(_serializableRunState.questsInProgress);
			_runState.lastShopsSeen = _serializableRunState.lastShopsSeen;
			_runState.playerState = PlayerStatus.PlayerState.CreateFromData(_runState, _serializableRunState);
			_runState.UpdateOfficerFilterFromBattleship(_runState.playerState.Battleship);
			_runState.fightWonCount = _serializableRunState.fightWonCount;
			_runState.chapterNumber = _serializableRunState.chapterNumber;
			return _runState;
		}
		
		public SerializableRunState ToSerializableData() {
			// Captures the randomizers, the sector, the navigation model, the counters, the
			// position, the difficulty, the exclusions, the quests and the shop history. The
			// player state fills in its own part last.
			var serializedRun = new SerializableRunState("1.0.4", null);
			serializedRun.runRandomizer = currentRunRandomizer.ToSerializableData();
			serializedRun.sectorRandomizer = currentSectorRandomizer.ToSerializableData();
			serializedRun.sectorNumber = SectorNumber;
			serializedRun.sectorNavigationModel = currentSectorNavigationModel.ToSerializableData();
			serializedRun.alertChangesRegistered = alertChangesRegistered;
			serializedRun.eventCountSinceLastNegativeEvent = eventCountSinceLastNegativeEvent;
			serializedRun.anomalyEventCountSinceLastNegativeEvent = anomalyEventCountSinceLastNegativeEvent;
			serializedRun.fightWonCount = fightWonCount;
			serializedRun.currentSystemIndex = currentSectorNavigationModel.Graph.GetSystemIndex(playerState.CurrentSystem);
			// The POI index is the current POI's position in its system. When it is negative
			// despite an initialized POI, 0 is written and the assertion fails. When no POI is
			// set, -1 is written.
			if (playerState.CurrentPOIInitialized) {
				serializedRun.currentPOIIndex = playerState.CurrentSystem.PointsOfInterest.IndexOf(playerState.CurrentPOI);
			}
			if (serializedRun.currentPOIIndex < 0) {
				if (playerState.CurrentPOIInitialized) {
					serializedRun.currentPOIIndex = 0;
					Assert.IsFalse(true, "Recovering from saving error, currentPOIIndex was negative");
				} else {
					serializedRun.currentPOIIndex = -1;
				}
			}
			serializedRun.difficulty = difficulty;
			serializedRun.existingOfficerFilter = this.ExistingOfficerFilter.ToString();
			serializedRun.tier2OfficerGotCount = this.tier2OfficerGotCount;
			serializedRun.questsInProgress = this.questsInProgress;
			serializedRun.lastShopsSeen = this.lastShopsSeen;
			serializedRun.chapterNumber = this.chapterNumber;
			playerState.FillSerialisableData(serializedRun);
			return serializedRun;
		}
	}
}
