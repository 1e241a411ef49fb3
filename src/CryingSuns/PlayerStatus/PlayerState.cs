/*
 * Holds the player's run state: fuel, scrap and commandos, the battleship, the current navigation
 * system and POI, the fight descriptor and run and sector statistics. CreateFromData rebuilds it
 * from a SerializableRunState, and FillSerialisableData writes it back, including which dock each
 * squadron, weapon and officer sits in. Navigation changes go through ChangeCurrentSystem and
 * ChangeCurrentPOI, which update visit stats, schedule a save and raise change events. Resource
 * changes clamp at zero and report the applied delta to listeners. A sun-refuel balancer tracks
 * how far rolls drift from the expected average and limits consecutive minimum rolls, using the
 * battleship's refuel upgrade level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Assertions;
using CryingSuns.Expedition;
using CryingSuns.Fight;
using CryingSuns.Outcomes;
using CryingSuns.Navigation;
using CryingSuns.Serialization;
using CryingSuns.Tools;
using UnityEngine.Events;

namespace CryingSuns.PlayerStatus
{
    public class PlayerState
    {
        /// <summary>
        /// Raised by TriggerWaitForFuel, after the +1 fuel outcome has been applied.
        /// </summary>
        public UnityAction OnWaitForFuel;
        /// <summary>
        /// Raised by ChangeCurrentSystem only when the system actually changes, after the system is
        /// marked visited and a save is scheduled.
        /// </summary>
        public UnityAction<NavigationSystem> OnCurrentSystemChanged;
        /// <summary>
        /// Raised through TriggerPoiChangeEvent, and only while a POI is set.
        /// </summary>
        public UnityAction<POI> OnCurrentPoiChanged;
        /// <summary>
        /// Raised by the CurrentFightDescriptor setter only when a different descriptor is
        /// assigned.
        /// </summary>
        public UnityAction<FightDescriptor> OnFightChanged;


        /// <summary>
        /// Stays null until CreateInitialPlayerBattleship or CreateSavedPlayerBattleship runs; most
        /// methods below dereference it without a null check.
        /// </summary>
        private BattleshipState battleship = null;
        public BattleshipState Battleship => battleship;

        /// <summary>
        /// Cleared to null by ResetForNewSector.
        /// </summary>
        public string dialogBookmark;
        //stats
        public int totalRunDifferentPoiVisited = 0;
        /// <summary>
        /// Counts only first visits outside the story premises, like the run total, and is reset by
        /// ResetForNewSector and restored from save data.
        /// </summary>
        public int totalSectorDifferentPoiVisited = 0;

        public int totalScrapWon = 0;

        public int totalScrapLost = 0;

        public int totalFuelWon = 0;
        public int totalFuelLost = 0;

        public int totalCommandosWon = 0;
        public int totalCommandosLost = 0;

        public bool needToWaitForRefuel = false;


        /// <summary>
        /// Null after ResetForNewSector until ChangeCurrentSystem or a load assigns a system.
        /// </summary>
        private NavigationSystem currentSystem = null;
        public NavigationSystem CurrentSystem
        {
            get
            {
                // A missing system only fails an assertion outside confined mode; the getter still
                // returns null, so callers that may run before a system is set should test
                // CurrentSystemIsInitialized.
                if (currentSystem == null && !RootScene.GameInConfinedMode)
                {
                    Assert.IsFalse(true, "There should never be a case where there are no current system defined.");
                }

                return currentSystem;
            }
        }

        /// <summary>
        /// Reads the field directly, so it never triggers the getter's assertion.
        /// </summary>
        public bool CurrentSystemIsInitialized => currentSystem != null;

        private POI currentPOI = null;
        /// <summary>
        /// Reset to null whenever the system changes, so it is only valid after ChangeCurrentPOI
        /// for the new system.
        /// </summary>
        public POI CurrentPOI
        {
            get
            {
                if (currentPOI == null && !RootScene.GameInConfinedMode)
                {
                    Assert.IsFalse(true, "There should never be a case where there are no current POI defined.");
                }

                return currentPOI;
            }
        }

        /// <summary>
        /// Null-safe check that bypasses the CurrentPOI assertion; TriggerPoiChangeEvent relies on
        /// it.
        /// </summary>
        public bool CurrentPOIInitialized => currentPOI != null;



        private FightDescriptor currentFightDescriptor;
        public FightDescriptor CurrentFightDescriptor
        {
            get { return currentFightDescriptor; }
            set
            {
                // Reassigning the same descriptor does nothing, so OnFightChanged fires once per
                // real change.
                if (currentFightDescriptor != value)
                {
                    currentFightDescriptor = value;
                    if (OnFightChanged != null)
                    {
                        OnFightChanged(currentFightDescriptor);
                    }
                }
            }
        }

        public int currentFightReward;


        /// <summary>
        /// Cleared by ResetForNewSector.
        /// </summary>
        public bool returnsFromFight = false;
        //Resources
        public event UnityAction<int, int> OnFuelChanged;
        /// <summary>
        /// Set only inside this class, through ChangeFuel or loading, so negative amounts are
        /// clamped before they are stored.
        /// </summary>
        public int Fuel { get; private set; }
        public event UnityAction<int, int> OnScrapChanged;
        public int Scrap { get; private set; }
        public event UnityAction<int, int> OnCommandosChanged;
        public int Commandos { get; private set; }
        public readonly int fuelMax;
        public readonly int scrapMax;        
        public readonly int commandosMax;
        public OfficerState SelectedHero { get; private set; }

        /// <summary>
        /// Running sum of (fuel generated minus expected average) over sun refuels;
        /// ShouldForceSunRefuel compares it with the configured min and max bounds.
        /// </summary>
        public float SunRefuelAverageDist { get; private set; } = 0f;
        /// <summary>
        /// How many more minimum-value sun refuel rolls are allowed in a row before a higher roll
        /// is forced; refilled from the refuel upgrade level.
        /// </summary>
        private int sunRefuelAllowedMinRoll;

        /// <summary>
        /// Starts with configured fuel and commandos and no scrap; no battleship exists yet.
        /// </summary>
        public PlayerState()
        {
            Fuel = GameConfig.Configuration.FuelStart;
            Scrap = 0;
            Commandos = GameConfig.Configuration.CommandosStart;
        }

        /// <summary>
        /// Rebuilds a player from save data. The battleship must be created first, because
        /// upgrades, squadrons, weapons, officers, hull damage and auxiliary systems are all
        /// applied to it, and the run state's sector graph must already exist to resolve the saved
        /// system index.
        /// </summary>
        public static PlayerState CreateFromData(RunState _runState, SerializableRunState _serializableRunState)
        {
            // The initializer runs after the constructor, so the saved amounts replace the
            // configured starting values; private setters are reachable here because this is
            // inside the class.
            PlayerState ret = new PlayerState()
            {
                Fuel = _serializableRunState.fuelAmount,
                Scrap = _serializableRunState.scrapAmount,
                Commandos = _serializableRunState.commandoAmount,

            };
            BattleshipDefinition battleshipDefinition = GameConfig.GetDefinition<BattleshipDefinition>(DatabaseType.Battleships, _serializableRunState.battleshipId);
            ret.CreateSavedPlayerBattleship(battleshipDefinition);

            ret.battleship.UpgradeModel.LoadFromData(_serializableRunState.upgrades);
            ret.battleship.hasUpgradedFuel = _serializableRunState.hasUpgradedFuel;
            ret.totalSectorDifferentPoiVisited = _serializableRunState.totalSectorDifferentPoiVisited;

            //AddSquadrons
            ret.battleship.Squadrons.Clear();
            // Lists are cleared first so that only the saved entries remain, each re-added at its
            // saved dock index.
            foreach (SerializableSquadronState serializedSquadron in _serializableRunState.squadrons)
            {
                SquadronDefinition squadDef = GameConfig.GetDefinition<SquadronDefinition>(DatabaseType.Squadrons, serializedSquadron.squadronKey);
                // Procedural definitions are regenerated from the stored seed, so the same seed
                // gives back the same squadron; FillSerialisableData stores GenericSeed for this.
                if (squadDef.IsProcedural())
                {
                    squadDef = squadDef.CreateRandomSquadronDefinition(serializedSquadron.seed);
                }
                ret.battleship.AddSquadronState(squadDef, serializedSquadron.isWrecked, serializedSquadron.dockIndex);
            }

            //AddWeapons
            ret.battleship.Weapons.Clear();
            // Weapons are restored from key and dock index only; no per-weapon state beyond that
            // is saved.
            foreach (SerializableWeaponState serializedWeapon in _serializableRunState.weapons)
            {
                ret.battleship.AddBattleshipWeaponState(serializedWeapon.weaponKey, serializedWeapon.dockIndex);
            }

            //Add Officers
            ret.battleship.Officers.Clear();
            foreach (SerializableOfficerState serializedOfficer in _serializableRunState.officers)
            {
                OfficerDefinition officerDef = GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, serializedOfficer.officerKey);
                // Like squadrons, procedural officers are rebuilt from their seed, then placed
                // with their injured flag and dock type.
                if (officerDef.IsProcedural())
                {
                    officerDef = officerDef.CreateRandomOfficerDefinition(serializedOfficer.seed);
                }
                ret.battleship.AddOfficerState(officerDef, serializedOfficer.isInjured, serializedOfficer.dockIndex, serializedOfficer.dockType);
            }

            //Hull damage
            for (int i = 0; i < _serializableRunState.hullBarLost; ++i)
            {
                // Hull damage is replayed one part at a time: a saved hullBarLost of 3 calls
                // DestroyHullPart three times.
                ret.battleship.BattleshipLife.DestroyHullPart();
            }

            //AddAuxiliarySystems
            ret.battleship.AuxiliarySystems.Clear();
            foreach (SerializableAuxSysState serializedAuxSys in _serializableRunState.auxiliarySystems)
            {
                AuxiliarySystemDefinition auxSysDef = GameConfig.GetDefinition<AuxiliarySystemDefinition>(DatabaseType.AuxiliarySystems, serializedAuxSys.auxSysKey);
                // Systems are added by type; when AddAuxiliarySystem returns null, the saved
                // parameter is skipped.
                AuxiliarySystem auxSys = ret.battleship.AddAuxiliarySystem(auxSysDef.Type);
                if (auxSys != null)
                {
                    auxSys.Load(serializedAuxSys.paramInt1);
                }
            }
            ret.battleship.docksInitialized = _serializableRunState.docksInitialized;

            // Recover saved POI
            ret.currentSystem = _serializableRunState.currentSystemIndex >= 0 ? _runState.CurrentSectorNavigationModel.Graph.GetSystemByIndex(_serializableRunState.currentSystemIndex) : null;

            // A saved system with a negative POI index is repaired to POI 0 in the passed data
            // object, and an assertion is failed to flag it.
            if (ret.currentSystem != null
                && _serializableRunState.currentPOIIndex < 0)
            {
                _serializableRunState.currentPOIIndex = 0;
                Assert.IsFalse(true, "Recoverring from loading error, currentPOIIndex was negative");
            }

            // With no system, the POI stays null as well.
            ret.currentPOI = (ret.currentSystem != null && _serializableRunState.currentPOIIndex >= 0)
                ? ret.currentSystem.PointsOfInterest[_serializableRunState.currentPOIIndex]
                : null;


            return ret;
        }


        /// <summary>
        /// Overwrites the squadron, weapon and officer lists with fresh ones on every call, so
        /// entries from an earlier save never accumulate.
        /// </summary>
        public void FillSerialisableData(SerializableRunState _serializableRunState)
        {
            _serializableRunState.fuelAmount = Fuel;
            _serializableRunState.scrapAmount = Scrap;
            _serializableRunState.commandoAmount = Commandos;

            _serializableRunState.squadrons = new List<SerializableSquadronState>();
            _serializableRunState.weapons = new List<SerializableWeaponState>();
            _serializableRunState.officers = new List<SerializableOfficerState>();

            _serializableRunState.totalSectorDifferentPoiVisited = totalSectorDifferentPoiVisited;

            // Without a battleship, only the resource amounts, the sector stat and an empty
            // upgrade list are written.
            if (battleship != null)
            {
                _serializableRunState.battleshipId = battleship.BattleShipId;

                foreach (SquadronState squadronState in battleship.Squadrons)
                {
                    // dockIndex counts docks as they are scanned, so it holds the position of the
                    // dock holding this squadron; an undocked squadron is saved with -1.
                    int dockIndex = -1;
                    bool found = false;
                    foreach (Dock dock in battleship.SquadronDocks)
                    {
                        dockIndex++;
                        if (dock.CurrentDeployable != null && (dock.CurrentDeployable as DeployableSquadron).DeployableState == squadronState)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) { dockIndex = -1; }
                    _serializableRunState.squadrons.Add(new SerializableSquadronState()
                    {
                        squadronKey = squadronState.Id,
                        isWrecked = squadronState.Wrecked,
                        dockIndex = dockIndex,
                        seed = squadronState.GetDefinition().GenericSeed
                    });
                }

                // Same scan as for squadrons, over the weapon docks.
                foreach (BattleshipWeaponState weaponState in battleship.Weapons)
                {
                    int dockIndex = -1;
                    bool found = false;
                    foreach (Dock dock in battleship.WeaponDocks)
                    {
                        dockIndex++;
                        if (dock.CurrentDeployable != null && (dock.CurrentDeployable as DeployableWeapon).DeployableState == weaponState)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) { dockIndex = -1; }

                    _serializableRunState.weapons.Add(new SerializableWeaponState()
                    {
                        weaponKey = weaponState.Id,
                        dockIndex = dockIndex
                    });
                }

                // Officers can sit in support docks of three rooms. The hull, squadron and weapon
                // rooms are searched in that order, and dockType records the room where the
                // officer was found. Because the index restarts in each room, it is relative to
                // that room's support docks. An officer found nowhere keeps index -1 and the last
                // type tried, supportWeapon.
                foreach (OfficerState officerState in battleship.Officers)
                {
                    bool found = false;

                    int dockIndex = -1;
                    DockType dockType = DockType.supportHull;

                    foreach (Dock dock in battleship.GetSupportDocksOfRoom(BattleshipRoom.Hull))
                    {
                        dockIndex++;
                        if (dock.CurrentDeployable != null && (dock.CurrentDeployable as DeployableOfficer).DeployableState == officerState)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        dockIndex = -1;
                        dockType = DockType.supportSquadron;
                        foreach (Dock dock in battleship.GetSupportDocksOfRoom(BattleshipRoom.Squadrons))
                        {
                            dockIndex++;
                            if (dock.CurrentDeployable != null && (dock.CurrentDeployable as DeployableOfficer).DeployableState == officerState)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        dockIndex = -1;
                        dockType = DockType.supportWeapon;
                        foreach (Dock dock in battleship.GetSupportDocksOfRoom(BattleshipRoom.Weapons))
                        {
                            dockIndex++;
                            if (dock.CurrentDeployable != null && (dock.CurrentDeployable as DeployableOfficer).DeployableState == officerState)
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (!found) { dockIndex = -1; }

                    _serializableRunState.officers.Add(new SerializableOfficerState()
                    {
                        officerKey = officerState.Id,
                        seed = officerState.GetDefinition().GenericSeed,
                        isInjured = officerState.Damaged,
                        dockIndex = dockIndex,
                        dockType = dockType
                    });
                }

                // Only the count of broken hull parts is saved; CreateFromData replays it with
                // DestroyHullPart.
                _serializableRunState.hullBarLost = battleship.BattleshipLife.GetBrokenHullPartCount();

                _serializableRunState.upgrades = battleship.UpgradeModel.ToSerializableData();
                _serializableRunState.auxiliarySystems = battleship.AuxiliarySystems.ToSerializableData();
                _serializableRunState.docksInitialized = battleship.docksInitialized;

                _serializableRunState.hasUpgradedFuel = battleship.hasUpgradedFuel;
            }
            else
            {
                _serializableRunState.upgrades.items = new List<SerializableUpgradeItemState>();
            }
        }

        /// <summary>
        /// Clears per-sector position, dialog and fight-return state and the sector visit count;
        /// resources, battleship and run totals stay.
        /// </summary>
        public void ResetForNewSector()
        {
            currentSystem = null;
            currentPOI = null;
            dialogBookmark = null;
            returnsFromFight = false;
            totalSectorDifferentPoiVisited = 0;
        }

        /// <summary>
        /// Assigning the current system again does nothing. A new system clears the POI, because
        /// the old POI belongs to the old system, so callers must follow with ChangeCurrentPOI.
        /// </summary>
        public void ChangeCurrentSystem(NavigationSystem _system)
        {
            if (currentSystem != _system)
            {
                currentSystem = _system;
                currentPOI = null;
                // Dereferences the new system, so _system must not be null.
                currentSystem.SetVisited();

                GameState.ScheduleSave();

                if (OnCurrentSystemChanged != null)
                {
                    OnCurrentSystemChanged(currentSystem);
                }
            }
        }

        /// <summary>
        /// Nothing happens when the POI is unchanged, so visit counters and shop generation run
        /// once per arrival.
        /// </summary>
        public void ChangeCurrentPOI(POI _poi)
        {
            if (currentPOI != _poi)
            {
                currentPOI = _poi;
                // The visited flag is read before it is set below; reversing these steps would
                // stop first visits from ever being counted. Visits made while in the story
                // premises are never counted.
                if (!currentPOI.visited && !GameState.CurrentSaveState.StoryProgression.IsInStoryPremises)
                {
                    ++totalRunDifferentPoiVisited;
                    ++totalSectorDifferentPoiVisited;
                }
                currentPOI.visited = true;

                // Shop content and the story dialog are prepared before the POI event is raised,
                // so listeners see a ready POI.
                currentPOI.GenerateShopContentOnPOIIfNeeded();
                GameState.CurrentSaveState.StoryProgression.TryPrepareStoryDialog();

                _poi.RefreshEvent(false);

                TriggerPoiChangeEvent();

                // The save is scheduled last, after the POI state and the listeners have been
                // updated.
                GameState.ScheduleSave();
            }
        }

        /// <summary>
        /// Builds a fresh battleship and then fills the consecutive-min-roll allowance, which reads
        /// the new battleship's refuel upgrade level.
        /// </summary>
        public void CreateInitialPlayerBattleship(BattleshipDefinition _battleshipDef, SeededRandomizer _randomizer)
        {
            BattleshipDefinition new_battleship_def = _battleshipDef;
            battleship = BattleshipState.CreateInitialPlayerBattleship(new_battleship_def, _randomizer);
            ResetAllowedConsecutiveMinRoll();
        }

        /// <summary>
        /// The allowance comes from the configuration for the current refuel upgrade level.
        /// </summary>
        private void ResetAllowedConsecutiveMinRoll()
        {
            var refuel_level = Battleship.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.Refuel);
            sunRefuelAllowedMinRoll = GameConfig.Configuration.UpgradeConfiguration.GetMaxConsecutiveMin(refuel_level);
        }

        /// <summary>
        /// Call after each sun refuel. A minimum roll uses up one allowed consecutive minimum; any
        /// other roll refills the allowance.
        /// </summary>
        public void UpdateFromSunRefuelRolls(int _fuelGenerated)
        {
            if (_fuelGenerated == battleship.MinPossibleRefuel)
            {
                --sunRefuelAllowedMinRoll;
            }
            else
            {
                ResetAllowedConsecutiveMinRoll();
            }
            var refuel_level = Battleship.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.Refuel);
            // Adds the drift of this roll from the expected average: with an average of 3 and a
            // roll of 2, the running distance drops by 1.
            SunRefuelAverageDist += _fuelGenerated - GameConfig.Configuration.UpgradeConfiguration.ComputeAverageRefuel(refuel_level);
        }


        /// <summary>
        /// Decides whether the next sun refuel should be forced instead of rolled, and with what
        /// base and extra fuel. The consecutive-minimum limit is checked first, then a running
        /// distance above the max bound (a minimum is forced to pull it down), then one below the
        /// min bound (a maximum is forced). Both outputs are 0 when false is returned.
        /// </summary>
        public bool ShouldForceSunRefuel(out int _baseFuel, out int _additionalFuel)
        {
            _baseFuel = 0;
            _additionalFuel = 0;

            bool forceMax = SunRefuelAverageDist > GameConfig.Configuration.UpgradeConfiguration.SunRefuelMaxAverageDist;
            bool forceMin = SunRefuelAverageDist < GameConfig.Configuration.UpgradeConfiguration.SunRefuelMinAverageDist;

            if (sunRefuelAllowedMinRoll <= 0) //Enough allowed low_rolls, we forced an high roll
            {
                _baseFuel = Battleship.MinPossibleRefuel;
                // Forces a result of one more than the minimum: with extra fuel available it adds
                // 1 extra; otherwise the base is raised by 1. The allowance is then refilled.
                _additionalFuel = Mathf.Min(1, Battleship.MaxPossibleAdditionalRefuel);
                if (_additionalFuel == 0)
                {
                    ++_baseFuel;
                }
                ResetAllowedConsecutiveMinRoll();
                return true;
            }

            // Rolls have been above average for too long, so the lowest possible refuel is forced.
            if (forceMax)
            {
                _baseFuel = Battleship.MinPossibleRefuel;
                _additionalFuel = 0;
                return true;
            }

            // Rolls have been below average for too long, so the most fuel is forced; with no
            // extra fuel possible, the maximum base refuel is used instead.
            if (forceMin)
            {
                _baseFuel = Battleship.MinPossibleRefuel;
                _additionalFuel = Battleship.MaxPossibleAdditionalRefuel;
                if (_additionalFuel == 0)
                {
                    _baseFuel = Battleship.MaxPossibleBaseRefuel;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the battleship without its initial setup; CreateFromData fills in its contents
        /// afterwards.
        /// </summary>
        public void CreateSavedPlayerBattleship(BattleshipDefinition _battleshipDef)
        {
            battleship = BattleshipState.CreateSavedPlayerBattleship(_battleshipDef);
        }

        /// <summary>
        /// Also sets SelectedHero, because it goes through GetOfficerWithSkill.
        /// </summary>
        public bool HasOfficerWithSkill(OfficerSkill _requiredSkill)
        {
            return GetOfficerWithSkill(_requiredSkill) != null;
        }

        /// <summary>
        /// Clears SelectedHero.
        /// </summary>
        public void ResetOfficerWithSkill()
        {
            SelectHeroForDialog(null);
        }

        public void SelectHeroForDialog(OfficerState _officer)
        {
            SelectedHero = _officer;
        }

        /// <summary>
        /// Returns the first officer in list order with the skill and selects it as SelectedHero.
        /// When no officer matches, null is returned and SelectedHero keeps its previous value.
        /// </summary>
        public OfficerState GetOfficerWithSkill(OfficerSkill _requiredSkill)
        {
            foreach (OfficerState officerState in Battleship.Officers)
            {
                if (officerState.HasSkill(_requiredSkill))
                {
                    SelectHeroForDialog(officerState);
                    return officerState;
                }
            }
            return null;
        }

        public bool HasFuel => Fuel > 0;
        /// <summary>
        /// Positive amounts add to totalFuelWon; zero or negative amounts add to totalFuelLost.
        /// </summary>
        public void ChangeFuel(int _fuelAmount)
        {
            if (_fuelAmount > 0)
            {
                totalFuelWon += _fuelAmount;
            }
            else
            {
                totalFuelLost += _fuelAmount;
            }
            // A loss larger than the stock is cut to what is left: with 3 fuel and -5, realCount
            // is -3, fuel becomes 0 and listeners get (-3, 0).
            int realCount = Fuel + _fuelAmount < 0 ? -Fuel : _fuelAmount;
            Fuel += realCount;
            Assert.IsTrue(Fuel >= 0, "Fuel should never be negative");
            Fuel = Mathf.Max(0, Fuel);
            // No event fires when nothing changed, including losses applied at 0 fuel.
            if (realCount != 0 && OnFuelChanged != null)
            {
                OnFuelChanged(realCount, Fuel);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the scrap is short. Otherwise the cost is applied
        /// as a negative scrap outcome through the run state, and only upgrade purchases play the
        /// buy sound.
        /// </summary>
        public bool TryPayScrap(int _price, OutcomeContext _spendingContext)
        {
            bool payed = false;
            if (CanPayScrap(_price))
            {
                GameState.CurrentRunState.CreateSimpleOutcomeAndApply(_spendingContext, OutcomeItemType.Scrap, -_price);
                payed = true;

                if (_spendingContext == OutcomeContext.Upgrade)
                {
                    CryingSuns.Tools.Audio.WwiseEventLinks.TriggerNamedLink(CryingSuns.Tools.Audio.WwiseEventLinkNames.UI_Buy_Item);
                }
            }
            return payed;
        }

        /// <summary>
        /// A price equal to the current scrap can be paid, leaving 0.
        /// </summary>
        public bool CanPayScrap(int _price)
        {
            return Scrap >= _price;
        }

        /// <summary>
        /// Checks whether an outcome can be applied without going below limits. The optional
        /// quantities require that many non-wrecked squadrons or non-injured officers; the default
        /// -1 skips these checks. Each resource item is compared with the current amount on its
        /// own, not with a running total. Fight, wreck and hurt items always pass, while
        /// unsupported types return false and fail an assertion.
        /// </summary>
        public bool CanWillinglyApplyOutcome(OutcomeResult _result, int _wreckedConditionQty = -1, int _hurtConditionQty = -1)
        {
            bool canBeApplied = true;
            if (_wreckedConditionQty > 0)
            {
                canBeApplied = canBeApplied && Battleship.Squadrons.FindAll(squadron => !squadron.Wrecked).Count >= _wreckedConditionQty;
            }
            if (_hurtConditionQty > 0)
            {
                canBeApplied = canBeApplied && Battleship.Officers.FindAll(officer => !officer.Damaged).Count >= _hurtConditionQty;
            }

            foreach (OutcomeItem outcome in _result.OutcomeItems)
            {
                OutcomeItem item = outcome;
                switch (item.type)
                {
                    case OutcomeItemType.Fight:

                        break;
                    case OutcomeItemType.Fuel:
                    case OutcomeItemType.Scrap:
                    case OutcomeItemType.Commando:

                        // With 5 scrap, an item of -5 passes and -6 fails.
                        canBeApplied = canBeApplied && GetAmount(item.type) + item.amount >= 0;
                        break;

                    case OutcomeItemType.HullChange:

                        // At least one intact hull part must remain: with 3 intact parts, -2
                        // passes and -3 fails.
                        canBeApplied = canBeApplied && Battleship.BattleshipLife.GetNonBrokenHullPartCount() + item.amount >= 1;
                        break;

                    case OutcomeItemType.WreckSquadron:
                    case OutcomeItemType.HurtOfficer:

                        break;

                    case OutcomeItemType.BattleshipWeapon:
                    case OutcomeItemType.Officer:
                    case OutcomeItemType.Squadron:
                    case OutcomeItemType.KillOfficer:
                    case OutcomeItemType.Event:
                        canBeApplied = false;
                        Assert.IsTrue(canBeApplied, item.type.ToString() + ": Not implemented yet");
                        break;
                    default:
                        canBeApplied = false;
                        Assert.IsTrue(canBeApplied, "Unknown outcome type :" + item.type.ToString());
                        break;
                }
            }

            return canBeApplied;
        }

        /// <summary>
        /// Current amount for each resource-like outcome type; for any other type it fails an
        /// assertion and returns 0.
        /// </summary>
        public int GetAmount(OutcomeItemType _type)
        {
            switch (_type)
            {
                case OutcomeItemType.Fuel:
                    {
                        return Fuel;
                    }
                case OutcomeItemType.Scrap:
                    {
                        return Scrap;
                    }
                case OutcomeItemType.Commando:
                    {
                        return Commandos;
                    }
                case OutcomeItemType.HullChange:
                    {
                        return Battleship.BattleshipLife.GetNonBrokenHullPartCount();
                    }
                default:
                    Assert.IsFalse(true, $"Unimplemented GetAmount for type {_type}");
                    return 0;
            }
        }

        /// <summary>
        /// Goes through ChangeScrap so stats and events still update: with 10 scrap, SetScrap(4)
        /// applies -6.
        /// </summary>
        public void SetScrap(int _scrapAmount)
        {
            ChangeScrap(_scrapAmount - Scrap);
        }

        /// <summary>
        /// Same clamping and event rules as ChangeFuel, applied to scrap.
        /// </summary>
        public void ChangeScrap(int _scrapAmount)
        {
            if (_scrapAmount > 0)
            {
                totalScrapWon += _scrapAmount;
            }
            else
            {
                totalScrapLost += _scrapAmount;
            }
            int realCount = Scrap + _scrapAmount < 0 ? -Scrap : _scrapAmount;
            Scrap += realCount;
            Assert.IsTrue(Scrap >= 0, "Scrap should never be negative");
            Scrap = Mathf.Max(0, Scrap);
            if (realCount != 0 && OnScrapChanged != null)
            {
                OnScrapChanged(realCount, Scrap);
            }
        }

        /// <summary>
        /// Same clamping and event rules as ChangeFuel, applied to commandos.
        /// </summary>
        public void ChangeCommandos(int _commandosAmount)
        {
            if (_commandosAmount > 0)
            {
                totalCommandosWon += _commandosAmount;
            }
            else
            {
                totalCommandosLost += _commandosAmount;
            }
            int realCount = Commandos + _commandosAmount < 0 ? -Commandos : _commandosAmount;
            Commandos += realCount;
            Assert.IsTrue(Commandos >= 0, "Commandos should never be negative");
            Commandos = Mathf.Max(0, Commandos);
            if (realCount != 0 && OnCommandosChanged != null)
            {
                OnCommandosChanged(realCount, Commandos);
            }
        }

        /// <summary>
        /// Delegates the roll to the upgrade configuration with the current refuel level and the
        /// upgraded-fuel flag; the upgrade's share is returned through the out parameter and the
        /// total as the result.
        /// </summary>
        public int GenerateFuel(SeededRandomizer _randomizer, out int _fuelGeneratedByUpgrade)
        {
            var upgradeConfig = GameConfig.Configuration.UpgradeConfiguration;
            var refuel_level = Battleship.UpgradeModel.GetUpgradeCurrentLevel(UpgradeType.Refuel);
            return upgradeConfig.RollRefuelValues(refuel_level, _randomizer, out _fuelGeneratedByUpgrade, battleship.hasUpgradedFuel);
        }

        /// <summary>
        /// Fires nothing while no POI is set; ChangeCurrentPOI calls it, and it can be called again
        /// to re-notify listeners.
        /// </summary>
        public void TriggerPoiChangeEvent()
        {
            if (CurrentPOIInitialized && OnCurrentPoiChanged != null)
            {
                OnCurrentPoiChanged(currentPOI);
            }
        }

        public void TriggerWaitForFuel()
        {
            RunState currentRunState = GameState.CurrentRunState;
            // Waiting gives 1 fuel through the normal outcome path in the WaitAndRefuel context,
            // before listeners are told.
            currentRunState.CreateSimpleOutcomeAndApply(OutcomeContext.WaitAndRefuel, OutcomeItemType.Fuel, 1);

            if (OnWaitForFuel != null)
            {
                OnWaitForFuel();
            }
        }
    }
}
