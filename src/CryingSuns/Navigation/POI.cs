/*
 * Models one point of interest inside a navigation system: its name, category, shop, expedition,
 * potential threat, fuel and the event assigned to it, plus the background, middle-ground and
 * foreground visuals that follow from that event. The public constructor draws everything from one
 * seeded randomizer in a fixed order, while the private one, used by CreateFromData, only hooks
 * the parent system's alert event so saved state is restored without new draws. Events come from
 * RefreshEvent through AddEventFromType, which builds a tag filter string (event type, category,
 * quest, hull and faction constraints), makes weighted draws, keeps the candidate the save state
 * calls oldest, and retries once if it recurred too recently. SetEventId then re-derives prefabs,
 * ambiance and type description, and ToSerializableData and CreateFromData round-trip the state.
 */
using CryingSuns;
using CryingSuns.Expedition;
using CryingSuns.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Serialization.Navigation;
using CryingSuns.Space;
using CryingSuns.Events;

namespace CryingSuns.Navigation
{
	/// <summary>
	/// Class to store the data of a Point Of Interest on a navigation system.
	/// Not a MonoBehaviour anymore.
	/// </summary>
	[Serializable]
	public class POI
	{
		/// <summary>
		/// Matched with Contains against ForegroundItemPrefabDef.Id in ForegroundItemIsBattleship,
		/// so the prefix counts wherever it appears in the id.
		/// </summary>
		public const string FOREGROUND_BATTLESHIP_PREFIX = "foreground-battleship-";
		public const string FOREGROUND_CIVILIANSHIP_PREFIX = "foreground-civilianship-";

		/// <summary>
		/// Raised by SetPotentialThreat when the flag really changes, by MarkThreatAsOvercome, and
		/// by OnAlertLevelChanged at Suspicious or above; every raise is null-checked, so having no
		/// subscriber is allowed.
		/// </summary>
		public UnityAction<POI> OnThreatChange;
		/// <summary>
		/// Raised by MarkExpeditionAsDone; setting HasExpedition does not raise it.
		/// </summary>
		public UnityAction<POI> OnHasExpeditionChanged;

		public string name;
		/// <summary>
		/// Source for the name, descriptions, prefab, ambiance, shop and event picks; its state is
		/// written by ToSerializableData and rebuilt in CreateFromData.
		/// </summary>
		protected SeededRandomizer randomizer;
		/// <summary>
		/// Supplies visibility, alert level, system type and ambiance; both constructors subscribe
		/// OnAlertLevelChanged to its OnAlertChanged.
		/// </summary>
		NavigationSystem parentSystem;

		//Properties
		public string VisibleName { get { return parentSystem.HasVisibleName ? name : i18n.t ("cs.navigation.poi.name.unknown"); } }
		public string ImperialName 
		{ 
			get 
			{ 
				// Stays null unless an event that is not yet done carries the force-poi-name tag;
				// its value is appended to the localization key prefix.
				string _result = null;
				// in case of an event, always use the force name (even when parentSystem.HasVisibleName == false)
				if (HasEvent && EventDefinition.HasTag ("force-poi-name"))
					_result = i18n.t ("cs.imperialname." + EventDefinition.GetTagValue("force-poi-name"));

				return _result; 
			} 
		}
		/// <summary>
		/// Child of randomizer created once at construction, then saved and restored separately
		/// from the main randomizer.
		/// </summary>
		public SeededRandomizer ForegroundRandomizer { get; protected set; }
		public SeededRandomizer Randomizer
		{
			get { return randomizer; }
		}
		public NavigationSystem ParentSystem { get { return parentSystem; } }
		public Shop Shop 
		{
			// Reading Shop has side effects: when hasShop is true and no shop exists yet, the
			// getter creates one, drawing the next shop from the run and refreshing the
			// middle-ground prefab; with hasShop false it returns null.
			get
            {
				GenerateShopOnPOIIfNeeded(null);
				return shop;
            }
		}
		public StellarObjectAmbianceDefinition StellarObjectAmbianceDefinition { get; set; }
		public string InformationDescription { get; private set; }
		public string TypeDescription { get; private set; }
		public bool HasVisibleTypeDescription { get { return parentSystem.HasVisibleName; } }
		/// <summary>
		/// Turns false as soon as the event is marked done, even though EventId keeps its value.
		/// </summary>
		public bool IncludeQuest {  get { return EventDefinition != null && EventDefinition.IncludeQuest && !eventWasDone; } }
		public NavigationAlertLevel AlertLevel { get { return parentSystem.AlertLevel; } }
		/// <summary>
		/// The category of the POI (ship wreck, station...)
		/// </summary>
		public virtual POICategory Category { get; private set; }
		public PotentialThreatStatus ThreatStatus
		{
			// threatWasOvercome only counts while a threat is present: present and overcome gives
			// Overcome, not present gives Absent whatever the overcome flag holds.
			get
			{
				if (threatIsPresent)
				{
					if (threatWasOvercome)
						return PotentialThreatStatus.Overcome;
					return PotentialThreatStatus.Present;
				}
				return PotentialThreatStatus.Absent;
			}
		}
		/// <summary>
		/// PartiallyGenerated after the public constructor starts, FullyGenerated once
		/// GeneratePOIContent has run; restored from save as an int so content is not rebuilt.
		/// </summary>
		public GenerationStatus generationStatus { get; private set; }
		public ExpeditionModel Expedition { get; private set; }
		public bool ExpeditionIsDone { get; private set; }
		public bool HasExpedition { get; private set; }
		public bool CanGenerateFuel { get { return Category == POICategory.Asteroids && parentSystem.Type == SystemType.Normal; } }
		public int GeneratedFuel { get; private set; }
		public int FuelGeneratedByUpgrade { get; private set; }
		/// <summary>
		/// GeneratedFuel starts at -1 as a "not generated yet" marker, so a generated amount of 0
		/// still counts as generated.
		/// </summary>
		public bool HasGeneratedFuel { get { return GeneratedFuel >= 0; } }
		/// <summary>
		/// These three visibility flags also require the parent system to be Known, so a shop,
		/// expedition or threat can exist without being shown.
		/// </summary>
		public bool HasVisibleExpedition { get { return parentSystem.Visibility == SystemVisibilityType.Known && HasExpedition; } }
		public bool HasVisibleShop { get { return parentSystem.Visibility == SystemVisibilityType.Known && hasShop; } }
		public bool HasVisibleThreat { get { return parentSystem.Visibility == SystemVisibilityType.Known && HasPotentialThreat(); } }

		public PrefabDefinition MiddleObjectPrefabDef { get;  private set; }
		public PrefabDefinition MiddleObjectPrefabDef2 { get;  private set; }
		public PrefabDefinition ForegroundItemPrefabDef { get;  private set; }
		public bool ForegroundItemIsBattleship { get { return ForegroundItemPrefabDef != null && ForegroundItemPrefabDef.Id.Contains (POI.FOREGROUND_BATTLESHIP_PREFIX); } }
		public bool ForegroundBattleshipIsDamaged { get; private set; }

		/// <summary>
		/// False after EventProcessed even though EventId stays set; GetMiddleGroundType and
		/// RefreshForegroundPrefab test EventId or EventDefinition directly, so they still see a
		/// finished event.
		/// </summary>
		public bool HasEvent { get { return !eventWasDone && EventId != null; } }
		public string EventId
        {
            // A non-null id clears eventWasDone; null leaves it as is. The cached eventDefinition
            // is not touched here, which is why SetEventId replaces it alongside.
            private set
            {
				eventId = value;
				if (eventId != null)
					eventWasDone = false;
			}
            get { return eventId; }
        }
		public EventDefinition EventDefinition
        {
            get
            {
				// Lazily looked up by EventId and cached; after CreateFromData the cache is empty,
				// so the first read loads it from GameConfig.
				if (eventDefinition == null && EventId != null)
					eventDefinition = GameConfig.GetDefinition<EventDefinition>(DatabaseType.Events, EventId);

				return eventDefinition; 
			}
        }

        private Shop shop;
		/// <summary>
		/// True means a shop belongs here; the Shop instance itself may still be null and is
		/// created on demand.
		/// </summary>
		public bool hasShop;

		// Potential threat
		private bool threatIsPresent;
		private bool threatWasOvercome;

		// POI status
		public bool visited;
		public bool lockedForTuto;
		public int indexInSystem;
		/// <summary>
		/// When set, GenerateFuel uses this amount as is and reports no upgrade fuel.
		/// </summary>
		public int? forcedFuelToGenerate;

		// EVENT
		private bool fightDidOccurHere;
		public bool eventWasDone;
		public bool eventInProgress;
		private string eventId;
		private EventDefinition eventDefinition;
		/// <summary>
		/// Minimum distance from an event's last occurrence; below it AddEventFromType makes a
		/// second pick and keeps the farther one.
		/// </summary>
		public const int EVENT_DIST_MIN = 70;
		/// <summary>
		/// Number of weighted draws per FillWithEvents call, also used as the list's minimum
		/// capacity.
		/// </summary>
		public const int EVENT_PICK_COUNT = 15;
		/// <summary>
		/// Set by AddEventFromType after a successful pick and reset to None by SetEventId;
		/// GetFallbackEvent builds its filter from whatever value is stored at the time it runs.
		/// </summary>
		private EventType eventType;
		/// <summary>
		/// Static, so shared by every POI; BuildFactionFilterDistribution increments one of these
		/// per anomaly faction draw.
		/// </summary>
		private static int scrapperCount;
		private static int otherCount;

		/// <summary>
		/// Empty means no override; a non-empty id is looked up in the prefab definitions and
		/// applied last in the refresh methods, so it wins over event, shop and category picks.
		/// </summary>
		string overridingForegroundPrefabId = "";
		string overridingMiddleGroundPrefabId = "";
		string overridingMiddleGroundPrefabId2 = "";

		public POI(POICategory _category, NavigationSystem _parentSystem, SeededRandomizer _randomizer, string _name = null, bool _withExpedition = false)
		{
			// Draw order is fixed: child randomizer, generated name when none is given, expedition
			// randomizers, then descriptions and visuals; reordering these steps changes which
			// value each draw gets.
			randomizer = _randomizer;
			ForegroundRandomizer = randomizer.CreateChild();
			parentSystem = _parentSystem;
			name = _name == null ? NameGenerator.GetRandomPOIName(_category, parentSystem, this.randomizer) : _name;

			// Subscribed so suspicious or hostile alert clears this POI's threat and flags its
			// shop.
			parentSystem.OnAlertChanged += OnAlertLevelChanged;

			generationStatus = GenerationStatus.PartiallyGenerated;
			visited = false;
			HasExpedition = _withExpedition;
			// -1 marks fuel as not generated yet; HasGeneratedFuel reads this.
			GeneratedFuel = -1;
			ForegroundBattleshipIsDamaged = false;

			GeneratePOIContent (); //generate this content here for now, to allow for regeneration of the POI at war 0 and 50
			ResetCategorySpecifics (_category);
		}

		/// <summary>
		/// Constructor for deserialization
		/// </summary>
		private POI(NavigationSystem _parentSystem)
		{
			parentSystem = _parentSystem;

			parentSystem.OnAlertChanged += OnAlertLevelChanged;
		}

		/// <summary>
		/// Can be called again to change category: it re-draws both descriptions and, outside the
		/// test configuration, the ambiance and middle-ground prefab; the foreground prefab is left
		/// alone.
		/// </summary>
		public void ResetCategorySpecifics(POICategory _category)
		{
			Category = _category;
			InformationDescription = _category.GeneratePOIInformationDescription (randomizer);
			TypeDescription = _category.GeneratePOItypeDescription(randomizer, this);

			if (!GameConfig.IsUsingTestConfiguration)
			{
				RefreshPOIAmbiance();
				RefreshMiddleObjectPrefab ();
			}
		}

		public virtual void GeneratePOIContent ()
		{
			// Guarded by the status so repeated calls do nothing; an expedition gets a base child
			// randomizer whose own two children feed the artefact modifier and the model.
			if (generationStatus == GenerationStatus.PartiallyGenerated)
			{
				if (HasExpedition)
				{
					ExpeditionConfiguration _expeditionConfig = GameConfig.Configuration.ExpeditionConfiguration;
					SeededRandomizer _baseRandomizer = randomizer.CreateChild ();
					string _artefactModifierId = ExpeditionConfiguration.GetExpeditionArtefactModifierId (_baseRandomizer.CreateChild());
					Expedition = new ExpeditionModel(_expeditionConfig.MinExpeditionTeamSize, _baseRandomizer.CreateChild(), _artefactModifierId);
				}

				generationStatus = GenerationStatus.FullyGenerated;
			}
		}

		/// <summary>
		/// Updates the POI when the system alert level changes (threat etc.)
		/// </summary>
		public virtual void OnAlertLevelChanged(NavigationSystem _system)
		{
			// Only Suspicious and above act; lowering the alert later does not bring a cleared
			// threat back. OnThreatChange is raised here in addition to any raise inside
			// SetPotentialThreat.
			if (_system.AlertLevel >= NavigationAlertLevel.Suspicious)
			{
				if (shop != null)
					shop.SetInSuspiciousSystem();

				SetPotentialThreat (false);

				if (OnThreatChange != null)
					OnThreatChange(this);
			}
		}

		public void NewTurn()
		{
			// Hostile clears every POI's event; Suspicious clears only POIs the player is not at.
			// Re-picking right away happens only where the player stands, which only the hostile
			// case can reach.
			bool _isSuspicious = parentSystem.AlertLevel == NavigationAlertLevel.Suspicious;
			bool _isHostile = parentSystem.AlertLevel == NavigationAlertLevel.Hostile;
			bool _isPlayerHere = GameState.CurrentRunState.PlayerState.CurrentPOI == this;

			if (_isHostile || (_isSuspicious && !_isPlayerHere))
			{
				SetEventId(null); 
				// Reset after SetEventId so RefreshEvent's early return on a done event does not
				// block the new pick.
				eventWasDone = false;
				fightDidOccurHere = false;

				// If the event old event was a particular event (forced or anomaly), we want to keep the aspect of the event if the alert is suspicious
				if (_isPlayerHere)
					RefreshEvent ();

			}

		}

		/// <summary>
		/// Generates shop only if it is not already created
		/// </summary>
		/// <param name="_shopId">A shop we ask to generate, independently of hasShop. Using null if it is not forced</param>
		public void GenerateShopOnPOIIfNeeded(string _shopId = null)
		{
			// && binds tighter than ||, so this reads (shop == null && hasShop) || _shopId !=
			// null: a forced id always replaces an existing shop, while an empty forced id passes
			// this test but takes the GetNextShop branch below.
			if (shop == null && hasShop || _shopId != null)
			{
				Shop _newShop;
				if (string.IsNullOrEmpty(_shopId))
				{
					_newShop = GameState.CurrentRunState.GetNextShop(randomizer);
				}
				else
				{
					_newShop = GameConfig.Definitions.Shops[_shopId];
				}

				// The POI works on the instance returned by Instantiate and keeps the source
				// definition in originalDefinition.
				shop = Shop.Instantiate(_newShop);
				shop.originalDefinition = _newShop;

                // Any alert above Neutral marks a freshly created shop as being in a suspicious
                // system.
                if (parentSystem.AlertLevel > NavigationAlertLevel.Neutral)
				{
					shop.SetInSuspiciousSystem();
				}

				hasShop = true;
				// Shop set, we want to make sure we use this shop's prefab
				RefreshMiddleObjectPrefab();
			}
		}

		public void GenerateShopContentOnPOIIfNeeded()
        {
			// No-op when hasShop is false; otherwise ensures the shop exists, generates its
			// content from this POI's randomizer, and asserts the content is complete.
			if (hasShop)
			{
				GenerateShopOnPOIIfNeeded();
				shop.GenerateContent(randomizer);
				if (!shop.ContentIsFullyGenerated())
                {
					Assert.IsTrue(false, "GenerateShopContentOnPOIIfNeeded did not fully generate shop content");
                }
			
			}
		}

		public void SetPotentialThreat(bool _hasPotentialThreat = true)
		{
			// Acts only on a real change, resetting the overcome flag each time. Clearing the
			// threat also drops the foreground override id but does not refresh
			// ForegroundItemPrefabDef, so the current foreground stays until the next
			// RefreshForegroundPrefab.
			if (threatIsPresent != _hasPotentialThreat)
			{
				threatIsPresent = _hasPotentialThreat;
				threatWasOvercome = false;

				if (_hasPotentialThreat == false)
				{
					overridingForegroundPrefabId = "";
				}

				if (OnThreatChange != null)
					OnThreatChange (this);
			}
		}

		public void MarkThreatAsOvercome ()
		{
			// Set whether or not a threat is present; ThreatStatus only reports Overcome while
			// threatIsPresent is true.
			threatWasOvercome = true;
			if (OnThreatChange != null)
				OnThreatChange (this);
		}

		public void MarkExpeditionAsDone ()
		{
			ExpeditionIsDone = true;
			if (OnHasExpeditionChanged != null)
				OnHasExpeditionChanged (this);
		}

		public bool HasPotentialThreat ()
		{
			// An overcome threat returns false here: present plus overcome gives Overcome, not
			// Present.
			return ThreatStatus == PotentialThreatStatus.Present;
		}

		public override string ToString()
		{
			return "POI: " + name + " - threat: " + ThreatStatus.ToString() + " - " + generationStatus.ToString() + " - " + hasShop;
		}

		/// <summary>
		/// Sets the Background ambiance to folder (only for folder event in FolderMenu)
		/// </summary>
		public void ForceFolderAmbiance()
		{
			// Unlike RefreshPOIAmbiance, this refreshes the sun right away without checking that
			// the controller exists or that this POI is the displayed one.
			StellarObjectAmbianceDefinition = ParentSystem.systemAmbiance.GetRandomSunAmbiance(randomizer, SunAmbianceDefinition.folderTag);
			StellarSystemController.Instance.RefreshSun();
		}

		/// <summary>
		/// Picks a background prefab that's suitable for the given POI
		/// </summary>
		void RefreshPOIAmbiance()
		{
			// Starts from null so every branch below either picks an ambiance or leaves it empty
			// on purpose.
			StellarObjectAmbianceDefinition = null;
			bool _noCurrentAmbiance = false;
			// SetEventId calls this method without its own test-configuration check, so the guard
			// is repeated here.
			if (!GameConfig.IsUsingTestConfiguration)
			{
				if (HasEvent)
				{
					if(EventDefinition.ForceNothingAtBackground())
                    {
                        // Only non-asteroid POIs may stay empty; for asteroids the flag stays
                        // false and the fallback below picks a category ambiance, e.g. asteroids
                        // plus an event forcing nothing still get Category.PickStellarAmbiance.
                        _noCurrentAmbiance = Category != POICategory.Asteroids;
					}
					else
					{
						//When arriving at first system
						if (Category == POICategory.Asteroids)
						{
							bool enteringSector = ParentSystem.Type == SystemType.Enter && GameState.CurrentRunState.IsFirstSectorOfChapter;
							bool lastSector = GameState.CurrentRunState.IsLastSystemOfRun;
							// Outside the opening sector, asteroids entering the first sector of a
							// chapter or in the run's last system get a folder-tagged sun; every
							// other asteroid event uses the event's own sun ambiance.
							if (!GameState.CurrentRunState.IsOpeningSector && (enteringSector || lastSector))
							{
								StellarObjectAmbianceDefinition = ParentSystem.systemAmbiance.GetRandomSunAmbiance(randomizer, SunAmbianceDefinition.folderTag);
							}
							else
							{
								StellarObjectAmbianceDefinition = EventDefinition.GetSunAmbianceDefinition(randomizer, parentSystem.systemAmbiance);
							}
						}
						else
						{
							StellarObjectAmbianceDefinition = EventDefinition.GetPlanetAmbianceDefinition(randomizer, parentSystem.systemAmbiance);
						}
					}
				}
				else
				{
					StellarObjectAmbianceDefinition = Category.PickStellarAmbiance(parentSystem.systemAmbiance, randomizer);
				}

				// Fallback for any branch that produced null, unless the event asked for an empty
				// background.
				if (!_noCurrentAmbiance && StellarObjectAmbianceDefinition == null)
				{
					StellarObjectAmbianceDefinition = Category.PickStellarAmbiance(parentSystem.systemAmbiance, randomizer); // fallback
					Assert.IsNotNull(StellarObjectAmbianceDefinition, "StellarObjectAmbianceDefinition should not be null");
                }
                bool _stellarSystemControllerAvailable = StellarSystemController.Instance != null;
				// The sun is redrawn only when a controller exists and this POI is the one
				// currently shown.
				bool _poiIsCurrentlyDisplayed = GameState.HasPlayerState && GameState.PlayerState.CurrentPOIInitialized && this == GameState.PlayerState.CurrentPOI;

				if (_stellarSystemControllerAvailable && _poiIsCurrentlyDisplayed)
				{
					StellarSystemController.Instance.RefreshSun();
				}
            }
        }

		/// <summary>
		/// Picks a suitable middleground object
		/// </summary>
		void RefreshMiddleObjectPrefab()
		{
			if(!GameConfig.IsUsingTestConfiguration)
			{
				// Layered pick: a base from the shop or the category's forced prefab, then the
				// event prefab, then a non-forced fallback, then overrides. Reading Shop can
				// create the shop, which re-enters this method once; the outer pass then
				// recomputes these fields.
				MiddleObjectPrefabDef2 = null;
				if (hasShop)
					MiddleObjectPrefabDef = Shop.PickMiddleObjectPrefab();
				else
					MiddleObjectPrefabDef = Category.PickForcedMiddleObjectPrefab(parentSystem.Type, randomizer);

				if (HasEvent)
				{
					PrefabDefinition _eventMiddleObjectPrefabDef = null;
					// Returning here also skips the fallback and both overrides, leaving
					// MiddleObjectPrefabDef as the shop or forced pick and MiddleObjectPrefabDef2
					// null.
					if (EventDefinition.ForceNothingAtMiddleGround())
					{
						_eventMiddleObjectPrefabDef = null;
						return;
					}
					// May be null; with no base prefab it is copied as is, and the fallback below
					// fills the gap.
					_eventMiddleObjectPrefabDef = EventDefinition.GetSpaceMiddleObjectPrefab(randomizer);

					// If we don't have a shop or wanted a shop with this POI, let's just add the event prefab
					if (MiddleObjectPrefabDef == null)
						MiddleObjectPrefabDef = _eventMiddleObjectPrefabDef;
					else
					{
						// If this prefab is normally forced AND the event wants us to have a station anyway, let's use the event's
						if (MiddleObjectPrefabDef.HasTag("station") && _eventMiddleObjectPrefabDef != null && _eventMiddleObjectPrefabDef.HasTag("station"))
						{
							MiddleObjectPrefabDef = _eventMiddleObjectPrefabDef;
							MiddleObjectPrefabDef2 = null;
						}
						// if not, let's add it as a second prefab
						else
							MiddleObjectPrefabDef2 = _eventMiddleObjectPrefabDef;

					}

				}

				// Uses the non-forced category pick, unlike the base pick at the top.
				if (MiddleObjectPrefabDef == null)
				{
					if (hasShop)
						MiddleObjectPrefabDef = Shop.PickMiddleObjectPrefab();
					else
						MiddleObjectPrefabDef = Category.PickMiddleObjectPrefab(parentSystem.Type, randomizer);
				}

				// Overrides are applied last and only when non-empty, so they win over every pick
				// above.
				if (!string.IsNullOrEmpty(overridingMiddleGroundPrefabId))
				{
					MiddleObjectPrefabDef = GameConfig.Definitions.Prefabs[overridingMiddleGroundPrefabId];
				}

				if (!string.IsNullOrEmpty(overridingMiddleGroundPrefabId2))
				{
					MiddleObjectPrefabDef2 = GameConfig.Definitions.Prefabs[overridingMiddleGroundPrefabId2];
				}
			}
		}

		public POIMiddleGroundType GetMiddleGroundType()
		{
			// Without an EventId the type reads undiscovered whatever prefab is set; EventId is
			// tested rather than HasEvent, so a finished event still reveals the type.
			if (EventId != null )
			{
				if (MiddleObjectPrefabDef == null)
                {
					return POIMiddleGroundType.none;
                }
				else
                {
					return GetMiddleGroundType(MiddleObjectPrefabDef);
                }
			}

			return  POIMiddleGroundType.undiscovered;
		}

		public POIMiddleGroundType GetMiddleGroundType2()
		{
			// Same rule as GetMiddleGroundType, for the second middle-ground prefab.
			if (EventId != null)
			{
				if (MiddleObjectPrefabDef2 == null)
				{
					return POIMiddleGroundType.none;
				}
				else
				{
					return GetMiddleGroundType(MiddleObjectPrefabDef2);
				}
			}

			return POIMiddleGroundType.undiscovered;
		}

		public POIMiddleGroundType GetMiddleGroundType(PrefabDefinition _prefabDefinition)
		{
			
			// Uses the first "type" tag; a missing tag asserts and returns unknown.
			Tag? _type = _prefabDefinition.TryGetFirstTag("type");
			if (!_type.HasValue )
			{
				Assert.IsFalse (true, "Missing middleObjectPrefab ID: " + _prefabDefinition.Id);
				return POIMiddleGroundType.unknown; //not found
			}

			try
			{
				// Parsing ignores case, so a tag value of "NONE" becomes POIMiddleGroundType.none;
				// a value that fails to parse asserts and returns unknown.
				return (POIMiddleGroundType)Enum.Parse(typeof(POIMiddleGroundType), _type.Value.specifiedValue, true);
			}
			catch
			{
				Assert.IsFalse(true, "Invalid middle ground type: " + _prefabDefinition.Id + " (type=" + _type.Value.specifiedValue + ")");
				return POIMiddleGroundType.unknown; // fallback
			}
		}

		public void SetOverridingForegroundPrefabId (string _prefabId)
		{
			// Takes effect immediately; an empty or null id removes the override on this same
			// refresh.
			overridingForegroundPrefabId = _prefabId;
			RefreshForegroundPrefab();
		}

		/// <summary>
		/// Set the middleground object to a new prefabId, and update the parallax. Can be used to change a station to a derelict for example.
		/// </summary>
		public void SetOverridingMiddleGroundPrefabId (string _prefabId)
		{
			overridingMiddleGroundPrefabId = _prefabId;
			RefreshMiddleObjectPrefab ();
		}

		/// <summary>
		/// Set the middleground object to a new prefabId, and update the parallax. Can be used to change a station to a derelict for example.
		/// </summary>
		public void SetOverridingMiddleGroundPrefabId2(string _prefabId)
		{
			overridingMiddleGroundPrefabId2 = _prefabId;
			RefreshMiddleObjectPrefab();
		}

		void RefreshForegroundPrefab()
		{
			// Starts cleared, so the foreground shows only what this pass picks: nothing when
			// there is no event definition or it forces an empty foreground.
			ForegroundItemPrefabDef = null;
			ForegroundBattleshipIsDamaged = false;

			// no foreground prefab
			if (EventDefinition == null || EventDefinition.ForceNothingAtForeground())
			{
				ForegroundItemPrefabDef = null;
			}
			else if (!GameConfig.IsUsingTestConfiguration && EventId != null && !fightDidOccurHere)
			{ 
				// Needs a non-test configuration, an EventId and no fight here yet; a finished
				// event still passes, since EventDefinition rather than HasEvent is tested.
				ForegroundItemPrefabDef = EventDefinition.GetSpaceFrontObjectPrefab(randomizer);

				if (EventDefinition.NeedDamagedBattleship)
				{
					ForegroundBattleshipIsDamaged = true;
				}
			}


			// prefab specified by the player
			if (!string.IsNullOrEmpty(overridingForegroundPrefabId))
			{
				ForegroundItemPrefabDef = GameConfig.Definitions.Prefabs[overridingForegroundPrefabId];
			}
		}

		/// <summary>
		/// Get event constraints from a event database and some constraints, and return the filter you can apply on itemDbs
		/// </summary>
		public string GetFilterForEventWithPOIConstraints(string _filterToComplete)
        {
			// Same result as AddPOIConstraintsToEventFilter with exclusion set to hasShop ||
			// HasExpedition, so POIs with a shop or expedition never get no-interaction events.
			string filter = POICategoryExtensions.GetEventFilter(Category, _filterToComplete);

			if (hasShop || HasExpedition)
				filter += " && !no-interaction";

			return filter;
		}

		public int GenerateFuel()
		{
			// Three sources in priority order: forced amount (upgrade share 0), the player's
			// forced sun refuel, else the player's random generation drawn from this POI's
			// randomizer. Example: forced refuel with base 2 and upgrade 1 stores 3 and 1. Each
			// call overwrites both values.
			int _fuelGeneratedByUpgrade = 0;
			if (forcedFuelToGenerate.HasValue)
				GeneratedFuel = forcedFuelToGenerate.Value;
			else
            {
				int _base;
				if (GameState.CurrentRunState.PlayerState.ShouldForceSunRefuel(out _base, out _fuelGeneratedByUpgrade))
					GeneratedFuel = _base + _fuelGeneratedByUpgrade;
				else
					GeneratedFuel = GameState.PlayerState.GenerateFuel(randomizer, out _fuelGeneratedByUpgrade);
			}
			FuelGeneratedByUpgrade = _fuelGeneratedByUpgrade;
			return GeneratedFuel;
		}

		public void FightOccured()
		{
			// Hides the event's foreground object from now on; an override id still shows.
			fightDidOccurHere = true;
			RefreshForegroundPrefab();
		}

		public void RefreshEvent(bool _forceBossForTest = false)
		{
			// Keeps an existing or finished event; only an empty, unfinished POI gets a new pick.
			if (eventWasDone || EventId != null)
				return;

			// For debug reasons
			if (_forceBossForTest)
			{
				AddEventFromType(EventType.Boss);
				return;
			}

			// Normal systems choose by priority Hostile, Suspicious, present threat, then Normal,
			// all with hull constraints; Exit systems get a Boss without them; other system types
			// get no event here.
			switch (parentSystem.Type)
			{
				case SystemType.Normal:
					if (AlertLevel == NavigationAlertLevel.Hostile)
					{
						AddEventFromType(EventType.Hostile, true);
					}
					else if (AlertLevel == NavigationAlertLevel.Suspicious)
					{
						AddEventFromType(EventType.Suspicious, true);
					}
					else if(threatIsPresent)
					{
						AddEventFromType(EventType.PotentialThreat, true);
					}
					else
					{
						AddEventFromType(EventType.Normal, true);
					}
					break;

				case SystemType.Exit:
					AddEventFromType(EventType.Boss);
					break;
			}
		}

		/// <summary>
		/// Refresh Prefabs which are displayed at background etc (unless its eventId parameter is not set to a specific event filter)
		/// </summary>
		public void SetEventId(string _eventId, EventDefinition _eventDefinition = null)
		{
			// Runs only on change, so re-setting the same id keeps the current visuals. Passing
			// the definition skips the lazy lookup; the refreshes and description draw from
			// randomizer, and eventType is reset to None for the caller to set.
			if (EventId != _eventId)
			{
				EventId = _eventId;
				this.eventDefinition = _eventDefinition;
				RefreshForegroundPrefab();
				RefreshMiddleObjectPrefab();
				RefreshPOIAmbiance();
				eventType = EventType.None;
				TypeDescription = Category.GeneratePOItypeDescription(randomizer, this);
			}
		}

		bool FillWithEvents(List<EventDefinition> _eventListToFill, out string filterToUse/*Needed for debugging*/, EventType _type, bool _shouldAddPlayerStatusConstraints = false)
		{
			// True only in chapter 5 after the empire story event; it is passed as
			// BuildEventFilter's _noEmpire, not as its _lastSector, which receives
			// IsLastSectorOfChapter.
			bool _lastSector = GameState.CurrentChapterNumber == 5 && GameState.CurrentSaveState.StoryProgression.HasSeenStoryEventEmpireChapterFive();


			filterToUse = BuildEventFilter(_type, Category, hasShop || HasExpedition, GameState.CurrentRunState.IsLastSectorOfChapter,
				GameState.CurrentRunState.MainFaction, _lastSector, _shouldAddPlayerStatusConstraints, randomizer);
			bool _eventFound = false;

			// The list is appended to, not cleared, so the second PickBestEvent in
			// AddEventFromType sees the first pass's entries too, up to 30 in all.
			if (_eventListToFill.Capacity < EVENT_PICK_COUNT)
				_eventListToFill.Capacity = EVENT_PICK_COUNT;

			// The string converts to a TagFilter, which writes one weight per entry of the whole
			// production event table.
			TagFilter _filter = filterToUse;
			List<float> _weightList = PoolList<float>.Reserve();
			_filter.Filter(GameConfig.ProdDefinitions.Events, _weightList);
			// Draws are with replacement, so one event can fill several slots; a failed draw adds
			// null so the list keeps one slot per draw.
			for (int i = 0; i < EVENT_PICK_COUNT; i++)
			{
				EventDefinition _eventCandidate = null;

				//We perform a weighted random program by changing into zeros percent of discarded events classified by system.
				int _randomIndex = randomizer.WeightedChoice (_weightList);
				// -1 means no event had a positive weight, so this slot stays null.
				if (_randomIndex == -1)
					Assert.IsFalse (true, "index should not be equal to -1 for filter " + filterToUse);
				else
				{
					_eventCandidate = GameConfig.ProdDefinitions.Events.ReadOnlyEntries [_randomIndex];
					if (_eventCandidate == null)
						_eventCandidate = GetFallbackEvent (filterToUse, _lastSector, randomizer);

				}

				if (_eventCandidate != null)
				{
					_eventListToFill.Add(_eventCandidate);
					_eventFound = true;
				}
				else
				{
					_eventListToFill.Add(null);
				}

			}

			PoolList<float>.Free(_weightList);

			return _eventFound;

		}

		EventDefinition PickBestEvent(List<EventDefinition> _eventListToFill, out string filterToUse/*Needed for debugging*/, EventType _type, bool _shouldAddPlayerStatusConstraints = false)
		{
			// Null when every draw failed; otherwise the save state chooses the oldest among the
			// listed candidates, nulls included.
			EventDefinition _bestEventCandidate = null;
			if (FillWithEvents(_eventListToFill, out filterToUse, _type, _shouldAddPlayerStatusConstraints))
			{
				//Now we choose the oldest event of the list (or try to)
				_bestEventCandidate = GameState.CurrentSaveState.GetOldestEventId(_eventListToFill);
			}

			return _bestEventCandidate;
		}

		private void AddEventFromType(EventType _type, bool _shouldAddPlayerStatusConstraints = false)
		{
			// Cleared first so the new event starts unfinished and its foreground object is not
			// hidden by an earlier fight.
			eventWasDone = false;
			fightDidOccurHere = false;

			EventDefinition _bestEventOfDistance = null;

			// Scripted openers: while anomalyEventDoneCount is below the configured list size,
			// threat events take anomalies in order, e.g. count 0 with three configured takes
			// FirstAnomalies[0]; in sector 3 with no unlocked officer, a threat event takes the
			// forced cryopod.
			bool firstAoD = (_type == EventType.PotentialThreat && GameState.CurrentSaveState.anomalyEventDoneCount < GameConfig.Configuration.EventsConfiguration.FirstAnomalies.Count);
			bool forceEmpire = (_type == EventType.PotentialThreat && GameState.CurrentRunState.SectorNumber == 3 && GameState.CurrentSaveState.GetUnlockedOfficerCount() == 0);
			if (firstAoD)
			{
				string theId = GameConfig.Configuration.EventsConfiguration.FirstAnomalies[GameState.CurrentSaveState.anomalyEventDoneCount];
				_bestEventOfDistance = GameConfig.ProdDefinitions.Events[theId];
			}
			else if (forceEmpire)
			{
				string forcedId = GameConfig.Configuration.EventsConfiguration.ForcedCryopod;
				_bestEventOfDistance = GameConfig.ProdDefinitions.Events[forcedId];
			}
			else
			{
				List<EventDefinition> _listOfEvents = PoolList<EventDefinition>.Reserve();

				string filterUsed;
				_bestEventOfDistance = PickBestEvent(_listOfEvents, out filterUsed, _type, _shouldAddPlayerStatusConstraints);

				int _eventDistance = GameState.CurrentSaveState.GetEventDistanceFromLastOccurence(_bestEventOfDistance);

				//if event distance < EVENT_DIST_MIN select another event
				if (_eventDistance < EVENT_DIST_MIN)
				{
					//Pick a new event
					EventDefinition _eventCandidate = PickBestEvent(_listOfEvents, out filterUsed, _type, _shouldAddPlayerStatusConstraints);
					int _secondEventDistance = GameState.CurrentSaveState.GetEventDistanceFromLastOccurence(_eventCandidate);

					// If we found a better candidate let's use it instead
					if (_secondEventDistance > _eventDistance)
					{
						_bestEventOfDistance = _eventCandidate;
					}
				}

				PoolList<EventDefinition>.Free(_listOfEvents);
			}

			if (_bestEventOfDistance != null)
			{
				SetEventId (_bestEventOfDistance.Id, _bestEventOfDistance);
				// Set after SetEventId, since SetEventId resets eventType to None.
				eventType = _type;
			}
			else
			{
				Assert.IsFalse (true, "Unable to find any events !");
			}

		}

		public static string BuildEventFilter(EventType _eventType, POICategory _category, bool _excludeNoInteraction, bool _lastSector, FactionName _mainFaction, bool _noEmpire, bool _shouldAddPlayerStatusConstraints, SeededRandomizer _randomizer)
		{
			string baseFilter = "";

			// Boss uses the _mainFaction argument, while Suspicious and Hostile read the run's
			// main faction directly; an unhandled type asserts and continues with an empty base.
			switch (_eventType)
			{
				case EventType.Boss:
					baseFilter = "@event-boss && faction=" + _mainFaction;
					break;

				case EventType.Normal:
					// Beacons use the general normal-event tag; other categories use the
					// interactive-POI tag.
					if (_category == POICategory.Beacon)
					{
						baseFilter = "@event-normal";
					}
					else
					{
						baseFilter = "@event-normal-interactive-poi";
					}

					break;
				case EventType.PotentialThreat:
					baseFilter = BuildAnomalyFilter(_randomizer);
					break;
				case EventType.Suspicious:
					baseFilter = "@event-suspicious && faction=" + GameState.CurrentRunState.MainFaction.ToString();
					break;
				case EventType.Hostile:
					baseFilter = "@event-hostile && faction=" + GameState.CurrentRunState.MainFaction.ToString();
					break;
				default:
					Assert.IsTrue(false, "Unimplemented eventType for BuildEventFilter: " + _eventType);
					break;
			}

			return BuildEventFilterFromBase(baseFilter, _category, _excludeNoInteraction, _lastSector, _mainFaction, _noEmpire, _eventType, _randomizer, _shouldAddPlayerStatusConstraints);

		}

		static private string BuildAnomalyFilter(SeededRandomizer _randomizer)
		{
			string baseFilter = "";

			List<float> weightList = PoolList<float>.Reserve();

			// can't have bad events if on 1 hull left.
			bool noNegative = !GameConfig.Configuration.EventsConfiguration.PlayerCanHaveBadEvent();

			var _eventsConfig = GameConfig.ProdConfiguration.EventsConfiguration;

			// Weight order must match the index branches below: 0 fight, 1 negative, 2 positive, 3
			// police; negative and police drop to 0 when bad events are not allowed.
			weightList.Add(_eventsConfig.AnomalyForcedFightPercent); //ENCOUNTER
			weightList.Add(noNegative ? 0f : _eventsConfig.AnomalyNegative); //negative
			weightList.Add(_eventsConfig.AnomalyPositive); //positive
			weightList.Add(noNegative ? 0f : _eventsConfig.AnomalyPolice); //POLICE



			int i =  _randomizer.WeightedChoice (weightList);
			if (i == 0)
				baseFilter = "forced-fight";
			else if (i == 1)
				baseFilter = "outcome=negative";
			else if (i == 2)
				baseFilter = "outcome=positive";
			else if (i == 3)
				baseFilter = "local-ruler=police && faction=" + GameState.CurrentRunState.MainFaction.ToString();
			else
            {
				Assert.IsFalse(true, "Unable to identify random Anomaly filter index " + i);
				baseFilter = "forced-fight";
			}

			weightList.EFreeFromPool();

			// Appended without a leading space, e.g. index 2 gives "outcome=positive&& !special &&
			// !boss".
			return baseFilter + "&& !special && !boss";
		}

		static private string BuildEventFilterFromBase(string _baseFilter, POICategory _category, bool _excludeNoInteraction, bool _lastSector, FactionName _mainFaction, bool _noEmpire, EventType _eventType, SeededRandomizer _randomizer, bool _shouldAddPlayerStatusConstraints = false)
		{
			// Constraints are added in order category, quest, optional hull, then faction, which
			// wraps everything before it in parentheses.
			string filterToUse = _baseFilter ;
			filterToUse = AddPOIConstraintsToEventFilter(filterToUse, _category, _excludeNoInteraction);
			filterToUse = AddQuestConstraintsToEventFilter(filterToUse, _lastSector);
			if (_shouldAddPlayerStatusConstraints)
			{
				filterToUse = AddPlayerConstraintsToEventFilter(filterToUse, _eventType);
			}


			filterToUse = AddFactionConstraintsToEventFilter(filterToUse, _mainFaction, _noEmpire, _eventType, _randomizer);
			return filterToUse;
		}

		static public string BuildFallbackFilter(EventType _eventType, bool _excludeEmpireEvent, FactionName _mainFaction, SeededRandomizer _randomizer)
        {
			string filter;
			// The Suspicious and Hostile filters already name local-ruler, so
			// AddFactionConstraintsToEventFilter returns them unchanged; unhandled types assert
			// and return null.
			switch (_eventType)
			{

				case EventType.PotentialThreat:
					filter = "!boss && forced-fight && !context && !special && !no-interaction";
					break;
				case EventType.Normal:
					filter = "!boss && !context && !special && !no-interaction";
					break;
				case EventType.Boss:
					filter = "@event-boss";
					break;
				case EventType.Suspicious:
					filter = AddFactionConstraintsToEventFilter("local-ruler=police && !special", _mainFaction, false, _eventType, _randomizer);
					break;
				case EventType.Hostile:
					filter = AddFactionConstraintsToEventFilter("local-ruler=army && !special", _mainFaction, false, _eventType, _randomizer);
					break;
				default:
					Assert.IsTrue(false, "EventType not implemented for fallback event: " + _eventType);
					return null;
			}
			return filter;
		}

		EventDefinition GetFallbackEvent(string _originalFilter, bool _excludeEmpireEvent, SeededRandomizer _randomizer)
		{
			// Built from the stored eventType, not from the type being requested, and the lookup
			// below uses this POI's randomizer and the non-production definition set.
			string filter = BuildFallbackFilter(eventType, _excludeEmpireEvent, GameState.CurrentRunState.MainFaction, _randomizer);

			Assert.IsTrue(false, "Unable to find definition for filter \n" + _originalFilter + "\nUing fallback filter: " + filter);

			var _eventDefinition = GameConfig.Definitions.Events.GetDefinitionFromFilter(randomizer, filter);
			Assert.IsNotNull(_eventDefinition, "Unable to find fallback definition for filter " + filter);
			return _eventDefinition;
		}

		static public string AddPOIConstraintsToEventFilter(string _filterToComplete, POICategory _category, bool _excludeNoInteraction)
		{
			// Category constraints come first, then the optional no-interaction exclusion.
			string filter = _category.GetEventFilter(_filterToComplete);

			if (_excludeNoInteraction)
				filter += " && !no-interaction";

			return filter;
		}

		static public string AddQuestConstraintsToEventFilter(string _filterToComplete, bool _lastSector)
		{
			// Appended without a leading space when the quest exclusion is needed.
			if (_lastSector)
				_filterToComplete += "&& !with-quest";

			return _filterToComplete;
		}

		public static string AddPlayerConstraintsToEventFilter(string _filterToComplete, EventType _eventType)
		{

			string _result = _filterToComplete;

			// Index of the last unbroken hull part: 1 removes medium and large hull-loss events, 0
			// also removes small ones, and 2 or more leaves the filter as is.
			int sizeNum = GameState.CurrentRunState.PlayerState.Battleship.BattleshipLife.GetLastNonBrokenHullPartIndex();

			bool smallBroken = sizeNum == 1;
			bool allBroken = sizeNum == 0;

			if (allBroken || smallBroken)
			{
				_result += " && (!outcome-id=lose-hull-m && !condition=resources-lose-hull-m && !outcome-id=lose-hull-l && !condition=resources-lose-hull-l)";
			}
			if (allBroken)
			{
				_result += " && (!outcome-id=lose-hull-s && !condition=resources-lose-hull-s)";
			}


			return _result;
		}

		static public string AddFactionConstraintsToEventFilter(string _filterToComplete, FactionName _mainFaction, bool _noEmpire, EventType _eventType, SeededRandomizer _randomizer)
		{
			// Any filter naming local-ruler already fixes its faction and is returned as is; an
			// empty distribution also leaves it unchanged, otherwise the result reads "(filter) &&
			// faction=x".
			if (_filterToComplete.Contains("local-ruler"))
				return _filterToComplete; // faction filter is already specified


			string factionFilterDistributed = BuildFactionFilterDistribution(_mainFaction, _noEmpire, _eventType, _randomizer);
			if (factionFilterDistributed == ("")) // if empty we do not modify the filter with faction
				return _filterToComplete;

			return string.Format("({0}) && {1}", _filterToComplete, factionFilterDistributed);
		}

		static public string BuildFactionFilterDistribution(FactionName _mainFaction, bool _noEmpire, EventType _eventType, SeededRandomizer _randomizer)
		{
			string filter = "";

			// Only anomaly events get a random faction; other types either exclude the empire or
			// add nothing.
			if (_eventType == EventType.PotentialThreat)
			{
				List<float> weightList = PoolList<float>.Reserve();
				var _eventsConfig = GameConfig.ProdConfiguration.EventsConfiguration;
				// Weight 0 is "no faction", followed by one weight per faction in Enum.GetValues
				// order.
				weightList.Add(_eventsConfig.NoFactionPercent);

				// Each faction get an entry, this will be used to pick a random event
				foreach (FactionName _faction in Enum.GetValues(typeof(FactionName)) as FactionName[])
				{
					if (_noEmpire && _faction == FactionName.empire)
					{
						weightList.Add(0);
					}
					else if (_faction != _mainFaction)
						// if it's not main faction we get all our config from the FactionName enum
						weightList.Add(_faction.GetNotMainFactionEventPercent());
					else
						// if it's main faction we add the MainFactionPercent instead
						weightList.Add(GameConfig.ProdConfiguration.EventsConfiguration.MainFactionPercent);
				}

				int index = _randomizer.WeightedChoice (weightList);
				// Also covers -1, when no weight is positive, giving no faction filter.
				if (index <= 0)
				{
					filter = "";
					otherCount++;
				}
				else
				{
					// Shifts past the no-faction slot, e.g. index 2 becomes (FactionName)1; this
					// needs faction values to run 0, 1, 2 and so on in enum order.
					FactionName _pickedFaction = (FactionName)(index - 1);
					if (_pickedFaction == FactionName.scrapper)
						scrapperCount++;
					else
						otherCount++;

					filter = string.Format("faction={0}", _pickedFaction.ToString().ToLower());
				}


				weightList.EFreeFromPool();
			}
			else if (_noEmpire)
			{
				filter = "!faction=empire";
			}

			return filter;
		}

		public void EventProcessed()
		{
			eventWasDone = true;

			// Read while the definition is still cached; outcome=negative or a police ruler counts
			// as negative.
			bool _isNegative = EventDefinition != null && ( EventDefinition.HasTag("outcome=negative") || EventDefinition.HasTag("local-ruler=police") ); //Negative event are always Anomaly


			// Checked before MarkThreatAsOvercome, which makes HasPotentialThreat false
			// afterwards.
			if (HasPotentialThreat())
			{
				//Was an anomaly ! (the Visitor was always treated a normal event dur e conf) 
				MarkThreatAsOvercome();

				GameState.CurrentRunState.anomalyEventCountSinceLastNegativeEvent++;
            }

			GameState.CurrentRunState.eventCountSinceLastNegativeEvent++;

            // Resets run after the increments, so a negative anomaly leaves both counters at 0,
            // not 1.
            if (_isNegative)
			{
				GameState.CurrentRunState.anomalyEventCountSinceLastNegativeEvent = 0;
				GameState.CurrentRunState.eventCountSinceLastNegativeEvent = 0;
            }


            // The event is done but its definition stays, so the foreground is recomputed with the
            // same event; fightDidOccurHere still hides it.
            RefreshForegroundPrefab();
		}

		public SerializablePOI ToSerializableData()
		{
			SerializablePOI _serializedPOI = new SerializablePOI();

			_serializedPOI.name = name;
			// Randomizer states are stored so the restored POI continues its draws instead of
			// reseeding.
			_serializedPOI.randomizer = randomizer.ToSerializableData ();
			_serializedPOI.foregroundRandomizer = ForegroundRandomizer.ToSerializableData();
			_serializedPOI.eventType = (int)eventType;
			_serializedPOI.eventId = eventId;
			_serializedPOI.eventWasDone = eventWasDone;
			_serializedPOI.hasShop = hasShop;
			// Only an instantiated shop is saved; hasShop is saved separately, so a shop still
			// pending is created on demand after load.
			if (shop != null)
			{
				_serializedPOI.shop = shop.ToSerializableData ();
			}

			// Ambiance is stored as its index within the category's choices for the system
			// ambiance and resolved back the same way on load.
			_serializedPOI.stellarAmbianceDefinitionIndex = Category.GetStellarAmbianceIndex(ParentSystem.systemAmbiance, StellarObjectAmbianceDefinition);
			_serializedPOI.informationDescription = InformationDescription;
			_serializedPOI.typeDescription = TypeDescription;
			_serializedPOI.category = (int)Category;

			_serializedPOI.threatIsPresent = threatIsPresent;
			_serializedPOI.threatWasOvercome = threatWasOvercome;
			_serializedPOI.visited = visited;
			_serializedPOI.lockedForTutorial = lockedForTuto;
			_serializedPOI.generationStatus = (int)generationStatus;
			if (Expedition != null)
				_serializedPOI.expeditionModel = Expedition.ToSerializableData ();
			_serializedPOI.expeditionIsDone = ExpeditionIsDone;
			_serializedPOI.hasExpedition = HasExpedition;

			_serializedPOI.generatedFuel = GeneratedFuel;
			_serializedPOI.fuelGeneratedByUpgrade = FuelGeneratedByUpgrade;
			// Prefabs are stored by id; a null prefab writes nothing and stays null after load.
			if (MiddleObjectPrefabDef != null)
				_serializedPOI.middleObjectPrefabDefId = MiddleObjectPrefabDef.Id;

			if (MiddleObjectPrefabDef2 != null)
				_serializedPOI.middleObjectPrefabDefId2 = MiddleObjectPrefabDef2.Id;

			if (ForegroundItemPrefabDef != null)
				_serializedPOI.foregroundItemPrefabDefId = ForegroundItemPrefabDef.Id;

			_serializedPOI.foregroundBattleshipIsDamaged = ForegroundBattleshipIsDamaged;

			_serializedPOI.fightDidOccurHere = fightDidOccurHere;

			return _serializedPOI;
		}

		/// <summary>
		/// Create a new instance of POI from a SerializablePOI that was saved previously
		/// </summary>
		public static POI CreateFromData(SerializablePOI _serializedPOI, NavigationSystem _parentSystem, int _indexInSystem)
		{
			// The private constructor makes no randomizer draws, so everything below comes from
			// the saved data.
			POI _newPOI = new POI(_parentSystem);
			_newPOI.name = _serializedPOI.name;
			_newPOI.indexInSystem = _indexInSystem;
			_newPOI.randomizer = _serializedPOI.randomizer.ToSeededRandomizer();
			_newPOI.ForegroundRandomizer = _serializedPOI.foregroundRandomizer.ToSeededRandomizer();

			_newPOI.eventType = (EventType)_serializedPOI.eventType;
			// Assigned through the property, which clears eventWasDone for a non-null id, so
			// eventWasDone has to be restored after this line.
			_newPOI.EventId = _serializedPOI.eventId;
			_newPOI.eventWasDone = _serializedPOI.eventWasDone;
			_newPOI.hasShop = _serializedPOI.hasShop;
			if (_serializedPOI.shop != null)
			{
				_newPOI.shop = Shop.CreateFromData(_serializedPOI.shop);

                // The shop's suspicious flag is not taken from the save; it is re-applied from the
                // current alert level.
                if (_parentSystem.AlertLevel >= NavigationAlertLevel.Suspicious)
                {
					_newPOI.shop.SetInSuspiciousSystem();
				}
			}

			POICategory _category = (POICategory)_serializedPOI.category;

			// Uses the saved category, not the Category property, which is only assigned further
			// down.
			_newPOI.StellarObjectAmbianceDefinition = _category.GetStellarAmbianceByIndex(_parentSystem.systemAmbiance, _serializedPOI.stellarAmbianceDefinitionIndex);

			_newPOI.InformationDescription = _serializedPOI.informationDescription;
			_newPOI.TypeDescription = _serializedPOI.typeDescription;
			_newPOI.Category = _category;

			_newPOI.threatIsPresent = _serializedPOI.threatIsPresent;
			_newPOI.threatWasOvercome = _serializedPOI.threatWasOvercome;
			_newPOI.visited = _serializedPOI.visited;
			_newPOI.lockedForTuto = _serializedPOI.lockedForTutorial;
			// Restoring the status stops GeneratePOIContent from rebuilding the expedition.
			_newPOI.generationStatus = (GenerationStatus)_serializedPOI.generationStatus;
			_newPOI.HasExpedition = _serializedPOI.hasExpedition;
			_newPOI.ExpeditionIsDone = _serializedPOI.expeditionIsDone;
			if (_serializedPOI.expeditionModel != null)
				_newPOI.Expedition = ExpeditionModel.CreateFromData (_serializedPOI.expeditionModel);

			_newPOI.GeneratedFuel = _serializedPOI.generatedFuel;
			_newPOI.FuelGeneratedByUpgrade = _serializedPOI.fuelGeneratedByUpgrade;

			if (_serializedPOI.middleObjectPrefabDefId != null)
				_newPOI.MiddleObjectPrefabDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, _serializedPOI.middleObjectPrefabDefId);

			if (_serializedPOI.middleObjectPrefabDefId2 != null)
				_newPOI.MiddleObjectPrefabDef2 = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, _serializedPOI.middleObjectPrefabDefId2);

			if (_serializedPOI.foregroundItemPrefabDefId != null)
				_newPOI.ForegroundItemPrefabDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, _serializedPOI.foregroundItemPrefabDefId);

			_newPOI.fightDidOccurHere = _serializedPOI.fightDidOccurHere;
			_newPOI.ForegroundBattleshipIsDamaged = _serializedPOI.foregroundBattleshipIsDamaged;

			return _newPOI;
		}
	}
}
