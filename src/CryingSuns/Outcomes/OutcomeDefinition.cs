/*
 * Outcome definitions are Unity assets that hold a list of item generators. ComputeResult runs
 * each generator with one shared seeded randomizer and gathers their items into one OutcomeResult
 * for the given context. Each generator rolls an amount between its Min and Max, or picks concrete
 * squadrons and officers from the player's battleship, or picks a definition through a tag filter.
 * It then builds OutcomeItem values with resource scaling applied. OnEnable gives every generator
 * a reference to its owning definition, which the weapon, officer and squadron lookups pass on.
 * AverageEquivalentScrapValue adds up the generators' estimated worth in scrap without taking a
 * randomizer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.PlayerStatus;
using CryingSuns.UI;
using CryingSuns.Fight;


namespace CryingSuns.Outcomes
{
    [CreateAssetMenu(fileName = "Outcome Definition.asset", menuName = "Crying Suns/Definitions/Outcome Definition")]
    public class OutcomeDefinition : GenericDefinition
    {
        /// <summary>
        /// Generators run in this list order and share one randomizer, so reordering them changes
        /// which random values each one draws.
        /// </summary>
        [SerializeField] private List<OutcomeItemGenerator> outcomeItems = new List<OutcomeItemGenerator>();

        public IList<OutcomeItemGenerator> OutcomeItems
        {
            get { return this.outcomeItems; }
        }

        /// <summary>
        /// Each call builds a new result. Every generator draws from the same _randomizer, so the
        /// values one generator gets depend on how many the earlier generators used.
        /// </summary>
        public OutcomeResult ComputeResult(SeededRandomizer _randomizer, OutcomeContext _outcomeContext)
        {
            OutcomeResult _result = new OutcomeResult(_outcomeContext);

            _result.SetId(this.Id);

            foreach (OutcomeItemGenerator _generator in this.outcomeItems)
            {
                // The pooled list is copied to an array before Free hands it back to the pool. The
                // result therefore holds its own copy and not a list the pool may give out again.
                List<OutcomeItem> _itemsGenerated = PoolList<OutcomeItem>.Reserve();

                _generator.FillWithGeneratedItems(_itemsGenerated, _randomizer);

                _result.Add(_itemsGenerated.ToArray());

                PoolList<OutcomeItem>.Free(_itemsGenerated);
            }
            return _result;
        }

        /// <summary>
        /// The result is a sum of per-generator averages, not an average across generators; e.g.
        /// generators worth 15 and 40 give 55.
        /// </summary>
        public float GetAverageEquivalentScrapValue(int _sector = 1)
        {
            float _average = 0;
            foreach(OutcomeItemGenerator _generator in this.OutcomeItems)
            {
                _average += _generator.AverageEquivalentScrapValue(_sector);
            }
            return _average;
        }

        /// <summary>
        /// Unity calls this when the asset is loaded or enabled. definitionOwner is not serialized,
        /// so this restores it on each generator. A generator added afterwards has no owner until
        /// the next enable or an explicit SetOwner call.
        /// </summary>
        private void OnEnable()
        {
            foreach (OutcomeItemGenerator _generator in this.outcomeItems)
            {
                _generator.SetOwner(this);
            }
        }
    }

    /// <summary>
    /// One entry of an outcome: a type, an amount range, an optional tag filter id and optional
    /// extra text. These are expanded into OutcomeItem values when the outcome is computed.
    /// </summary>
    [Serializable]
    public class OutcomeItemGenerator : IDefinitionSubItem
    {
        /// <summary>
        /// A private field with no SerializeField, so Unity does not save it; it stays null until
        /// SetOwner is called.
        /// </summary>
        private OutcomeDefinition definitionOwner;
        [HideInInspector, SerializeField] public string editorName;
        [SerializeField] private OutcomeItemType type = default(OutcomeItemType);
        public OutcomeItemType Type { get { return this.type; } }

        [SerializeField] private int min = 1;
        public int Min { get { return this.min; } }

        [SerializeField] private int max = 1;
        public int Max { get { return this.max; } }

        /// <summary>
        /// Tag filter id used by the weapon, officer and squadron cases to pick a definition; the
        /// attribute allows it to be empty.
        /// </summary>
        [SerializeField, GenericDatabaseId(DatabaseType.TagFilters, _allowEmptyValue: true)] private string tagFilterId = default(string);
        /// <summary>
        /// Extra text copied onto Fight items and the ranged-amount items.
        /// AverageEquivalentScrapValue reads it as the upgrade kind for Upgrade.
        /// </summary>
        [SerializeField] private string additionalInformation = default(string);

        /// <summary>
        /// A _max of -1 means a fixed amount: (Scrap, 5) gives Min = Max = 5, while (Scrap, 5, 10)
        /// gives a range from 5 to 10.
        /// </summary>
        public OutcomeItemGenerator(OutcomeItemType _type, int _min, int _max = -1, string _tagFilterId = null, string _additionalInformation = null)
        {
            this.type = _type;
            this.min = _min;
            this.max = _max == -1 ? _min : _max;
            this.tagFilterId = _tagFilterId;
            this.additionalInformation = _additionalInformation;
        }

        /// <summary>
        /// Estimates worth as the midpoint amount times a per-unit scrap value; e.g. Fuel with Min
        /// 10 and Max 20 gives 15, times the resource factor, times the shop fuel cost. A negative
        /// midpoint skips the resource factor but still gets the unit value.
        /// </summary>
        public float AverageEquivalentScrapValue(int _sector = 1)
        {
            float _average = ((Min + Max) / 2f);
            // Resources are scaled as AddGeneratedItemToList scales them. In play mode the current
            // run's factor is used; outside play mode the normal difficulty's chapter 1 factor is
            // used.
            if (this.type.IsResource() && _average > 0)
            {
                if (Application.isPlaying)
                {
                    _average *= GameState.CurrentRunState.ResourceAdjustedFactor;
                }
                else
                {
                    _average *= GameConfig.Configuration.NormalDifficultyConfiguration.GetDifficultyForChapter(1).ResourcesAdjustedFactor;
                }
            }

            // Upgrade is handled here, before OutcomeItemType.EquivalentScrapValue, because that
            // method asserts for Upgrade. The per-unit cost comes from the upgrade kind held in
            // additionalInformation.
            if (Type == OutcomeItemType.Upgrade)
            {
                return _average * UpgradeModel.GetAverageUpgradeCostForType(additionalInformation);
            }
            return _average * this.type.EquivalentScrapValue(_sector);
        }

        public void SetOwner(OutcomeDefinition _owner)
        {
            this.definitionOwner = _owner;
        }
        /// <summary>
        /// Clears _itemsGenerated, then fills it with the items for one roll; the caller owns the
        /// list. A type with no case here fails the assertion and adds nothing, and Event also adds
        /// nothing.
        /// </summary>
        public void FillWithGeneratedItems(List<OutcomeItem> _itemsGenerated, SeededRandomizer _randomizer)
        {
            _itemsGenerated.Clear();

            switch (type)
            {
                default:
                    Assert.IsFalse(true, "Unimplemented outcome generator type " + type.ToString());
                    break;

                // Fight always yields exactly one item carrying additionalInformation; Min and Max
                // are ignored.
                case OutcomeItemType.Fight:
                    this.AddGeneratedItemToList(_itemsGenerated, this.type, _itemAmout: 1, _additionalInformation: this.additionalInformation);
                    break;

                // Picks a weapon definition through the run state's tag filter lookup, passing the
                // owner and a false better-drop flag; the single item carries that definition.
                case OutcomeItemType.BattleshipWeapon:
                    GenericDefinition _weaponDef = GameState.CurrentRunState.GetWeaponDefinitionFromFilterId(this.tagFilterId, _randomizer, definitionOwner, _betterDrop: false);
                    this.AddGeneratedItemToList(_itemsGenerated, this.type, 1, _definition: _weaponDef);
                    break;

                case OutcomeItemType.Officer:
                    string _officerFilterId = this.tagFilterId;
                    // The special drop filter replaces tagFilterId only in play mode, in sector 3,
                    // when the save has no unlocked officers and this generator uses the standard
                    // officer drop filter.
                    if (GameState.CurrentRunState.SectorNumber == 3
                        && GameState.CurrentSaveState.GetUnlockedOfficerCount() == 0
                        && this.tagFilterId == GameConfig.ProdConfiguration.OfficerConfiguration.OfficerDropFilterId
                        && Application.isPlaying)
                    {
                        _officerFilterId = GameConfig.ProdConfiguration.OfficerConfiguration.OfficerSpecialDropFilterId;
                    }
                    GenericDefinition _officerDef = GameState.CurrentRunState.GetOfficerDefinitionFromFilterId(_officerFilterId, _randomizer, definitionOwner);
                    // The extra text is a new random integer written as text. It is drawn after
                    // the definition lookup, so this case uses one more value from _randomizer.
                    this.AddGeneratedItemToList(_itemsGenerated, this.type, 1, _definition: _officerDef, _additionalInformation: _randomizer.IntValue.ToString());
                    break;

                case OutcomeItemType.Squadron:
                    GenericDefinition _squadronToGendef = GameState.CurrentRunState.GetSquadronDefinitionFromFilterId(this.tagFilterId, _randomizer, definitionOwner );
                    this.AddGeneratedItemToList(_itemsGenerated, this.type, 1, _definition: _squadronToGendef, _additionalInformation: _randomizer.IntValue.ToString());
                    break;

                case OutcomeItemType.WreckSquadron:
                    this.AddWreckSquadronsItems(_itemsGenerated, _randomizer);
                    break;

                case OutcomeItemType.HealSquadron:
                    this.AddHealSquadronItems(_itemsGenerated, _randomizer);
                    break;

                case OutcomeItemType.HurtOfficer:
                    this.AddSpecialOfficerOutcomes(_itemsGenerated, _randomizer, _selectHurtOnly: false, _selectHealthyFirst: true);
                    break;
                case OutcomeItemType.KillOfficer:
                    this.AddSpecialOfficerOutcomes(_itemsGenerated, _randomizer, _selectHurtOnly: false, _selectHealthyFirst: false);
                    break;
                case OutcomeItemType.HealOfficer:
                    this.AddSpecialOfficerOutcomes(_itemsGenerated, _randomizer, _selectHurtOnly: true, _selectHealthyFirst: false);
                    break;

                // These types roll one amount between Min and Max through _randomizer.Range and
                // emit a single item; resource scaling is applied later, in
                // AddGeneratedItemToList.
                case OutcomeItemType.Fuel:
                case OutcomeItemType.Scrap:
                case OutcomeItemType.Commando:
                case OutcomeItemType.HullChange:
                case OutcomeItemType.Upgrade:
                case OutcomeItemType.AlertChange:
                case OutcomeItemType.Quest:
                    this.AddGeneratedItemToList(_itemsGenerated, this.type, _randomizer.Range(this.min, this.max), _additionalInformation: this.additionalInformation);
                    break;

                case OutcomeItemType.Event:
                    break; // Nothing to compute
            }
        }

        /// <summary>
        /// Chooses up to a rolled number of intact squadrons to wreck, cheapest first, with one
        /// item each. Example: a roll of 3 with only two eligible squadrons yields two items, and
        /// with none eligible it yields nothing.
        /// </summary>
        private void AddWreckSquadronsItems(List<OutcomeItem> _itemsGenerated, SeededRandomizer _randomizer)
        {
            int _nbRepairs = _randomizer.Range(this.Min, this.Max);

            BattleshipState _battleship = GameState.PlayerState.Battleship;
            List<SquadronState> _malusSquadrons = PoolList<SquadronState>.Reserve(); // squadron to be wrecked
            _malusSquadrons.AddRange(_battleship.Squadrons);
            // The loop walks backwards so RemoveAt does not shift entries still to be checked.
            // Squadrons that are already wrecked, or that have the BasicTechnology ability, are
            // never chosen.
            for (int i = _malusSquadrons.Count - 1; i >= 0; i--)
            {
                SquadronState _state = _malusSquadrons[i];
                bool _basicSquadronTech = _state.GetDefinition().Abilities.Contains(HcoAbilityName.BasicTechnology);
                
                if (_state.Wrecked
                     || _basicSquadronTech)
                {
                    _malusSquadrons.RemoveAt(i);
                }
            }

            ShopConfiguration shopConfig = GameConfig.Configuration.ShopConfiguration;
            // Sorted by shop price, cheapest first. Squadrons with equal prices have no guaranteed
            // order, because List.Sort is not stable.
            _malusSquadrons.Sort((_squadron1, _squadron2) => 
            {
                int _cost1 = shopConfig.GetSquadronPrice(_squadron1.GetDefinition());
                int _cost2 = shopConfig.GetSquadronPrice(_squadron2.GetDefinition());
                return _cost1 - _cost2;
            });

            int _nbNonWrecked = Mathf.Min(_nbRepairs, _malusSquadrons.Count);
            for (int i = 0; i < _nbNonWrecked; i++)
            {
                SquadronState _squadron = _malusSquadrons[i];
                SquadronDefinition _squadronDef = _squadron.GetDefinition();
                // The extra text is the squadron's index in the battleship's own list, not in the
                // filtered and sorted copy.
                int _index = _battleship.Squadrons.IndexOf(_squadron);
                this.AddGeneratedItemToList(_itemsGenerated, this.type, _itemAmout: 1, _definition: _squadronDef, _additionalInformation: _index.ToString());
            }

            PoolList<SquadronState>.Free(_malusSquadrons);
        }

        /// <summary>
        /// Repairs up to a rolled number of wrecked squadrons, taken in shuffled order. If fewer
        /// squadrons are wrecked than rolled, only those get items, and the loop stops once the
        /// count reaches zero.
        /// </summary>
        private void AddHealSquadronItems(List<OutcomeItem> _itemsGenerated, SeededRandomizer _randomizer)
        {
            int _nbRepairs = _randomizer.Range(this.Min, this.Max);

            BattleshipState _battleship = GameState.PlayerState.Battleship;
            List<SquadronState> _healableSquadrons = PoolList<SquadronState>.Reserve();
            _healableSquadrons.AddRange(_battleship.Squadrons);
            // The shuffle is driven by the seeded randomizer, so the squadrons picked follow the
            // randomizer state.
            _healableSquadrons.EShuffle(_randomizer);
            for (int i = _healableSquadrons.Count - 1; i >= 0 && _nbRepairs > 0; i--)
            {
                SquadronState _state = _healableSquadrons[i];
                if (_state.Wrecked)
                {
                    SquadronDefinition _squadronDef = _state.GetDefinition();
                    int _index = _battleship.Squadrons.IndexOf(_state);
                    this.AddGeneratedItemToList(_itemsGenerated, this.type, _itemAmout: 1, _definition: _squadronDef, _additionalInformation: _index.ToString());
                    --_nbRepairs;
                }
            }
            PoolList<SquadronState>.Free(_healableSquadrons);
        }

        /// <summary>
        /// Emits hurt, kill or heal items for up to a rolled number of the battleship's officers.
        /// HurtOfficer sorts the officers and takes healthy ones first. KillOfficer and HealOfficer
        /// shuffle the officers instead, and HealOfficer takes only damaged ones.
        /// </summary>
        private void AddSpecialOfficerOutcomes(List<OutcomeItem> _itemsGenerated, SeededRandomizer _randomizer, bool _selectHurtOnly = false, bool _selectHealthyFirst = false)
        {
            int _nbOfficers = _randomizer.Range(this.Min, this.Max);

            OutcomeItemType _type = this.type;

            BattleshipState _battleship = GameState.PlayerState.Battleship;
            List<OfficerState> _officerList = PoolList<OfficerState>.Reserve();
            _officerList.AddRange(_battleship.Officers);
            if ( _selectHealthyFirst )
            {
                _officerList.Sort( (_officer1, _officer2) => {
                    // The reversed bool comparison puts damaged officers (true) before healthy
                    // ones (false). The loop below starts at the end of the list, which is the
                    // healthy side.
                    return _officer2.Damaged.CompareTo(_officer1.Damaged);
                } );
            }
            else
            {
                _officerList.EShuffle(_randomizer);
            }

            // The loop visits every officer even after the count reaches zero; _affect is then
            // false, so no further items are added.
            for (int i = _officerList.Count - 1; i >= 0; i--)
            {
                OfficerState _state = _officerList[i];

                bool _affect = _nbOfficers > 0;
                if (_selectHurtOnly)
                {
                    _affect = _affect && _state.Damaged;
                }
                if (_affect)
                {
                    OfficerDefinition _officerDef = _state.GetDefinition();
                    // Hurting an officer who is already damaged is emitted as KillOfficer. E.g. a
                    // roll of 3 with one healthy officer gives that officer HurtOfficer and gives
                    // two damaged officers KillOfficer.
                    if ( _officerList[i].Damaged && this.type == OutcomeItemType.HurtOfficer )
                    {
                        _type = OutcomeItemType.KillOfficer;
                    }
                    else
                    {
                        _type = this.type;
                    }
                    
                    // The extra text is the officer definition's GenericSeed, written as text.
                    this.AddGeneratedItemToList(_itemsGenerated, _type, _itemAmout: 1, _definition: _officerDef, _additionalInformation: _officerDef.GenericSeed.ToString());
                    --_nbOfficers;
                }
            }
            
            PoolList<OfficerState>.Free(_officerList);
        }

        /// <summary>
        /// Builds one OutcomeItem and applies the amount modifiers. Example: Scrap 10 with a
        /// resource factor of 1.2 becomes 12, then becomes 18 with ScrapRecovery at a factor of
        /// 1.5. Resource amounts of zero or below are not scaled.
        /// </summary>
        private void AddGeneratedItemToList(List<OutcomeItem> _itemsGenerated, OutcomeItemType _type, int _itemAmout, GenericDefinition _definition = null, string _additionalInformation = null)
        {
            OutcomeItem _itemToAdd = new OutcomeItem();
            _itemToAdd.type = _type;
            _itemToAdd.amount = _itemAmout;
            // Null or empty text leaves the item's additionalInformation at whatever value the new
            // OutcomeItem already had.
            if (!string.IsNullOrEmpty(_additionalInformation))
            {
                _itemToAdd.additionalInformation = _additionalInformation;
            }

            if (_type.IsResource()
                && _itemToAdd.amount > 0 )
            {
                _itemToAdd.amount = Mathf.RoundToInt(_itemToAdd.amount * GameState.CurrentRunState.ResourceAdjustedFactor );
            }

            // This step runs after the resource scaling, so Scrap is rounded twice, once for each
            // factor.
            if (_type == OutcomeItemType.Scrap
                 && _itemToAdd.amount > 0
                 && GameState.CurrentRunState.PlayerState.Battleship.HasAuxiliarySystemType(AuxiliarySystemType.ScrapRecovery))
            {
                _itemToAdd.amount = Mathf.RoundToInt(_itemToAdd.amount * GameConfig.Configuration.AuxiliarySystemsConfig.ScrapRecoveryScrapFactor);
            }

            // Without a definition the id stays unset. With one, the id is copied before
            // ComputeDefinition is called on the item.
            if (_definition != null)
            {
                _itemToAdd.id = _definition.Id;
                _itemToAdd.ComputeDefinition();
            }

            _itemsGenerated.Add(_itemToAdd);
        }
    }
}
