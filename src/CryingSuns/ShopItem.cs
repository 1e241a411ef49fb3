/*
 * Represents one shop slot or one piece of the player's gear offered for resale, carrying the
 * price, icon, label and stock shown in shop lists. A slot starts as a type, a stock and a
 * tag-filter id. For unit types, GenerateContent draws a definition from the run state, while
 * resale entries wrap the player's owned state object. Prices combine a configured base price, the
 * pirate-transponder discount and the owning shop's factor, so SetOwningShop must run before Price
 * or ResalePrice is read. TryBuy pays scrap, lowers stock and applies an outcome, while Sell
 * removes the owned object and pays back scrap.
 */
using UnityEngine;
using System;
using CryingSuns.Fight;
using CryingSuns.Outcomes;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.PlayerStatus;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace CryingSuns
{
    [System.Serializable]
    public class ShopItem : IDefinitionSubItem, UI.IListItem
    {
        /// <summary>
        /// Owned state object for resale entries. For shop slots it stays null until Item first
        /// derives it from the definition.
        /// </summary>
        private object item;
        /// <summary>
        /// Invoked with the new stock after each successful purchase. It may be null.
        /// </summary>
        public UnityAction<int> OnStockChanged;

        [HideInInspector]
        public string editorName;
        /// <summary>
        /// Tag-filter id that GenerateContent uses to choose a unit definition. It is required for
        /// unit types and null for resale entries.
        /// </summary>
        [SerializeField] [GenericDatabaseId(DatabaseType.TagFilters, true)] private string filterId;
        /// <summary>
        /// Stays null until the slot is generated, loaded or built from an owned object. It is
        /// private without SerializeField, so Unity does not save it.
        /// </summary>
        private GenericDefinitionWithIcon definition;
        public int stock;
        public ShopItemType type;

        /// <summary>
        /// Database asset passed to the run-state lookups during generation. OwningShop may be a
        /// runtime copy of it.
        /// </summary>
        private Shop originalShop;

        public bool IsContentGenerated
        {
            get
            {
                // Unit-related items count as generated once they have a definition. Fuel, repairs
                // and similar items are always ready.
                return IsUnitRelated() ? definition != null : true;
            }
        }
        
        public Sprite Sprite
        {
            get
            {
                // Fixed kinds take the first Image sprite inside a prefab named after the type;
                // for example, Fuel looks up "ShopItemFuelIcon". Unit items use their definition's
                // icon, and officers use their ability icon.
                switch (type)
                {
                    case ShopItemType.Fuel:
                    case ShopItemType.Commandos:
                    case ShopItemType.BattleshipRepair:
                        string iconName = "ShopItem" + type.ToString() + "Icon";
                        return GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, iconName).Prefab.GetComponentInChildren<UnityEngine.UI.Image>().sprite;
                    case ShopItemType.Squadron:
                    case ShopItemType.BattleshipWeapon:
                    case ShopItemType.AuxiliarySystem:
                        return Definition.Icon;
                    case ShopItemType.SquadronRepair:
                        // Uses the definition's icon when it has one, and otherwise the type's
                        // prefab icon, as the fixed kinds above do.
                        if(Definition.Icon != null)
                        {
                            return Definition.Icon;
                        }
                        string iconNameSpecialCase = "ShopItem" + type.ToString() + "Icon";
                        return GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, iconNameSpecialCase).Prefab.GetComponentInChildren<UnityEngine.UI.Image>().sprite;
                    case ShopItemType.Officer:
                        OfficerDefinition offDef = Definition as OfficerDefinition;
                        return offDef.OfficerAbillity.GetIcon();
                    case ShopItemType.OfficerHeal:
                        OfficerDefinition offDefHeal = Definition as OfficerDefinition;
                        // Falls back to the prefab icon when the item has no officer definition.
                        if (offDefHeal != null)
                        {
                            return offDefHeal.OfficerAbillity.GetIcon();
                        }
                        string iconNameAutoShopOfficer = "ShopItem" + type.ToString() + "Icon";
                        return GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, iconNameAutoShopOfficer).Prefab.GetComponentInChildren<UnityEngine.UI.Image>().sprite;
                    // Any type not listed, such as Scrap, asserts and returns no sprite.
                    default:
                        UnityEngine.Assertions.Assert.IsTrue(false, "WTF are you doing here, ShotItemType doesn't exist " + type);
                        return null;
                }
                
            }
        }

        public UnityEngine.Sprite Icon => Sprite;

        public string Label => ShopButtonLabel;

        public string Info => PriceLabel;

        /// <summary>
        /// Stock as shown in lists; for example, a stock of 3 reads "x3".
        /// </summary>
        public string SubInfo => "x" + stock.ToString();

        public object Item
        {
            get
            {
                // Caches the definition as a prop on first read. A definition that is not an
                // IBattleshipProp leaves this null, so it is looked up again on the next read.
                if (item == null)
                    item = definition as IBattleshipProp;
                return item;
            }
        }

        public GenericDefinitionWithIcon Definition
        {
            get
            {
                return definition;
            }
        }

        public Shop OwningShop { get; private set; }

        private int BasePrice
        {
            get
            {
                // Configured scrap price for this item, before any discount or shop factor.
                return GameConfig.Configuration.ShopConfiguration.GetShopItemScrapPrice(this);
            }
        }

        private int BaseResalePrice
        {
            get
            {
                // Tactical-log auxiliary systems price their own resale, and every other item uses
                // the configured resale price.
                if(this.Item is AuxSysTacticalLogs)
                {
                    return (this.Item as AuxSysTacticalLogs).GetResalePrice();
                }
                    return GameConfig.Configuration.ShopConfiguration.GetResalableItemPrice(this);
            }
        }


        public int ResalePrice
        {
            get
            {
                // Floors after scaling: a base of 45 in a shop whose resale factor is 0.5 gives
                // 22.
                return Mathf.FloorToInt(BaseResalePrice * OwningShop.GetResalePriceFactor());
            }
        }

        public float PlayerPriceFactor
        {
            get
            {
                float playerPriceFactor = 1f;
                // The discount applies only while a battleship exists and carries a pirate
                // transponder. The configured value is used directly as a multiplier.
                if (GameState.HasBattleship
                    && GameState.PlayerState.Battleship.HasAuxiliarySystemType(PlayerStatus.AuxiliarySystemType.PirateTransponder))
                {
                    playerPriceFactor *= GameConfig.Configuration.AuxiliarySystemsConfig.PirateTransponderDiscountPercent;
                }
                return playerPriceFactor;
            }
        }

        public int Price
        {
            get
            {
                // Floors after multiplying both factors: a base of 100 with a player factor of 0.5
                // and a shop factor of 1.5 costs 75.
                return Mathf.FloorToInt(BasePrice * PlayerPriceFactor * OwningShop.GetBuyPriceFactor());
            }
        }

        public bool IsDepleted
        {
            get
            {
                // Only a stock of exactly zero counts as depleted.
                return stock == 0;
            }
        }

        public string PriceLabel
        {
            get
            {
                return Price.ToString();
            }
        }

        public string ShopButtonStocks
        {
            get
            {
                // The localized text is placed into the format string, so a stock of 3 gives the
                // number followed by that text, inside parentheses.
                return string.Format("({0} " + Tools.Internationalization.i18n.t("cs.shop.remaining") + ")", stock);
            }
        }

        public string ShopButtonLabel
        {
            get
            {
                string buttonLabel = "unkown item label";
                // Checked in order, so an item holding an owned object is labeled by its
                // definition even if its type is a resource or an action.
                if (IsUnitRelated())
                {
                    // Requires the definition to implement IDefinitionI18n; otherwise the cast
                    // gives null and reading the name throws.
                    buttonLabel = (definition as IDefinitionI18n).I18nName;
                }
                else if(IsRessource())
                {
                    // Builds a lower-case key from the type; for example, Fuel gives
                    // "cs.resources.fuel.name".
                    buttonLabel = i18n.t("cs.resources." + type.ToString().ToLower() + ".name");
                }
                else if(IsShopAction())
                {
                    // For example, BattleshipRepair gives "cs.shop.actions.battleshiprepair".
                    buttonLabel = i18n.t("cs.shop.actions." + type.ToString().ToLower());
                }
                return buttonLabel;
            }
        }
        
        public override string ToString()
        {
            // A filter id is shown after an @. Without a definition, the type comes first, then
            // the stock. With one, the stock comes first, then the label.
            string filterIdTag = (string.IsNullOrEmpty(filterId)) ? "" : "@" + filterId;

            if (definition == null)
            {
                 return string.Format("{0} x {1} {2}", type.ToString(), stock, filterIdTag);
            }
            else
            {
                return string.Format("{1} x {0} {2}", ShopButtonLabel, stock, filterIdTag);

            }
            
        }

        /// <summary>
        /// Used for designer slots and for loading. No definition is set, so unit types need
        /// GenerateContent or CreateFromData to fill one in.
        /// </summary>
        public ShopItem(ShopItemType _type, int _stock, string _filterId = null)
        {
            type = _type;
            stock = _stock;
            filterId = _filterId;
        }

        /// <summary>
        /// Resale entry that wraps an owned object under an explicit type. Its definition is taken
        /// from that object.
        /// </summary>
        public ShopItem(IBattleshipProp _item, ShopItemType _type, int _stock)
        {
            type = _type;
            stock = _stock;
            filterId = null;
            item = _item;
            definition = (_item.GetGenericDefinition()) as GenericDefinitionWithIcon;
        }

        public ShopItem(IBattleshipProp _item)
        {
            stock = 1;
            filterId = null;
            item = _item;
            // Infers the type from the object's class. .Value throws InvalidOperationException
            // when the object is none of the four supported state types.
            type = GetShopItemTypeFromBattleshipProp(_item).Value;
            definition = (_item.GetGenericDefinition()) as GenericDefinitionWithIcon;
        }

        public void GenerateContent(Tools.SeededRandomizer _randomizer)
        {
            // Only the four unit types have a database, so every other type keeps a null
            // definition and is left unchanged here.
            if(GetDatabaseTypeForUnit(type).HasValue)
            {
                UnityEngine.Assertions.Assert.IsNotNull(filterId, "FilterId must be set for shop Item of type " + type);
                switch (type)
                {
                    case ShopItemType.BattleshipWeapon:
                        // Every call replaces the previous definition, which is what lets Shop
                        // retry a slot by simply calling again.
                        definition = GameState.CurrentRunState.GetWeaponDefinitionFromFilterId(filterId, _randomizer, originalShop, true);
                        break;
                    case ShopItemType.Officer:
                        OfficerDefinition offDef = GameState.CurrentRunState.GetOfficerDefinitionFromFilterId(filterId, _randomizer, originalShop);
                        // A procedural officer becomes a new instance built from the next random
                        // integer. That seed is what ToSerializeData later saves.
                        definition = (offDef.IsProcedural())
                                 ? offDef.CreateRandomOfficerDefinition(_randomizer.IntValue)
                                 : offDef;
                        break;
                    case ShopItemType.Squadron:
                        // Procedural squadrons work the same way as officers, seeded from the same
                        // randomizer.
                        SquadronDefinition squadDef = GameState.CurrentRunState.GetSquadronDefinitionFromFilterId(filterId, _randomizer, originalShop, true);
                        definition = (squadDef.IsProcedural())
                                     ? squadDef.CreateRandomSquadronDefinition(_randomizer.IntValue)
                                     : squadDef;
                        break;
                    case ShopItemType.AuxiliarySystem:
                        definition = GameState.CurrentRunState.GetAuxiliarySystemDefinitionFromFilterId(filterId, _randomizer, originalShop, true);
                        break;
                    default:
                        break;
                }
            }
        }

        private static ShopItemType? GetShopItemTypeFromBattleshipProp(IBattleshipProp _prop)
        {
            // Stays null for any other prop type.
            ShopItemType? _type = null;

            if(_prop is OfficerState)
            {
                _type = ShopItemType.Officer;
            }
            else if(_prop is BattleshipWeaponState)
            {
                _type = ShopItemType.BattleshipWeapon;
            }
            else if(_prop is SquadronState)
            {
                _type = ShopItemType.Squadron;
            }
            else if(_prop is AuxiliarySystem)
            {
                _type = ShopItemType.AuxiliarySystem;
            }
            return _type;
        }

        private static DatabaseType? GetDatabaseTypeForUnit(ShopItemType _type)
        {
            // Maps the four unit types to their databases and returns null for every other type.
            // Both GenerateContent and CreateFromData branch on that result.
            DatabaseType? databaseType = null;
            switch (_type)
            {
                case ShopItemType.BattleshipWeapon:
                    databaseType = DatabaseType.BattleshipWeapons;
                    break;
                case ShopItemType.Officer:
                    databaseType = DatabaseType.Officers;
                    break;
                case ShopItemType.Squadron:
                    databaseType = DatabaseType.Squadrons;
                    break;
                case ShopItemType.AuxiliarySystem:
                    databaseType = DatabaseType.AuxiliarySystems;
                    break;
                default:
                    break;
            }
            return databaseType;
        }

        public void SetOwningShop(Shop _shop, Shop _originalShop)
        {
            // OwningShop supplies the price factors and the resale refresh, and originalShop is
            // passed to the generation lookups.
            OwningShop = _shop;
            originalShop = _originalShop; 
        }

        public void Sell()
        {
            // Removes the exact owned object this entry wraps, then pays ResalePrice in scrap and
            // rebuilds the shop's resale list.
            BattleshipState _battleship = GameState.PlayerState.Battleship;
            switch (type)
            {
                case ShopItemType.Officer:
                    _battleship.RemoveOfficerState(this.Item as OfficerState);
                    break;
                case ShopItemType.Squadron:
                    _battleship.RemoveSquadron(this.Item as SquadronState);
                    break;
                case ShopItemType.BattleshipWeapon:
                    _battleship.RemoveWeapon(this.Item as BattleshipWeaponState);
                    break;
                case ShopItemType.AuxiliarySystem:
                    _battleship.RemoveItem(this.Item as AuxiliarySystem);
                    break;
                default:
                    Assert.IsTrue(false, "Not implemented Yet");
                    break;
            }
            GameState.CurrentRunState.CreateSimpleOutcomeAndApply(OutcomeContext.ShopSell, OutcomeItemType.Scrap, ResalePrice);
            OwningShop.RefreshResellingList();
        }

        public bool TryBuy()
        {
            // Passes no context, so it suits every type except OfficerHeal and SquadronRepair,
            // which need an OfficerState or a SquadronState context.
            return TryBuy<UnityEngine.Object> (null);
        }

        public bool TryBuy<T> (T _context) where T : class
        {
            // With no stock, payment is never attempted. When TryPayScrap returns false, stock is
            // left as it was and the method returns false.
            if (stock > 0 && GameState.PlayerState.TryPayScrap(Price, OutcomeContext.ShopBuy))
            {
                // Stock drops before the reward is applied, and listeners receive the new value;
                // for example, 3 becomes 2.
                stock -= 1;
                if (OnStockChanged != null)
                    OnStockChanged.Invoke(stock);
                OutcomeResult result = new OutcomeResult(OutcomeContext.ShopBuy);
                switch (type)
                {
                    // Resources and units go into one outcome that is applied below, while repair,
                    // heal and unwreck act directly on the player's state.
                    case ShopItemType.Commandos:        result.Add(new OutcomeItem(OutcomeItemType.Commando, 1)); break;
                    case ShopItemType.Fuel:             result.Add(new OutcomeItem(OutcomeItemType.Fuel, 1)); break;
                    case ShopItemType.BattleshipRepair: GameState.PlayerState.Battleship.BattleshipLife.RepairHullPart(); break;
                    // For OfficerHeal, _context must be the OfficerState to heal; for
                    // SquadronRepair, it must be the SquadronState to unwreck.
                    case ShopItemType.OfficerHeal:      (_context as OfficerState).Heal(); break;
                    case ShopItemType.SquadronRepair:   (_context as SquadronState).UnWreck(); break;
                    case ShopItemType.Officer:
                        OfficerDefinition _officerDef = Definition as OfficerDefinition;
                        // The id plus the seed as text identify the exact procedural officer to
                        // grant; squadrons do the same.
                        result.Add(new OutcomeItem(OutcomeItemType.Officer, 1,_officerDef.Id, _officerDef.GenericSeed.ToString()));
                        break;
                    case ShopItemType.Squadron:
                        SquadronDefinition _squadDef = Definition as SquadronDefinition;
                        result.Add(new OutcomeItem(OutcomeItemType.Squadron, 1, _squadDef.Id, _squadDef.GenericSeed.ToString()));
                        break;
                    case ShopItemType.BattleshipWeapon:
                        result.Add(new OutcomeItem(OutcomeItemType.BattleshipWeapon, 1, (Definition as BattleshipWeaponDefinition).Id));
                        break;
                    case ShopItemType.AuxiliarySystem:
                        result.Add(new OutcomeItem(OutcomeItemType.AuxiliarySystem, 1, (Definition as AuxiliarySystemDefinition).Id));
                        break;
                    default:
                        Assert.IsTrue(false, "Not implemented Yet");
                        break;
                }
                GameState.CurrentRunState.ApplyOutcome(result);
                // Rebuilds the resale list after the outcome, so that it reflects the battleship
                // at this point.
                OwningShop.RefreshResellingList();
                return true;
            }
            return false;
        }

        public bool IsUnitRelated()
        {
            // Any item with an IBattleshipProp attached also counts, whatever its type, and
            // reading Item may cache that prop from the definition.
            return (type == ShopItemType.BattleshipWeapon
                 || type == ShopItemType.Squadron
                 || type == ShopItemType.Officer
                 || type == ShopItemType.AuxiliarySystem
                 || Item != null);
        }

        public bool IsRessource()
        {
            return (type == ShopItemType.Scrap || type == ShopItemType.Fuel || type == ShopItemType.Commandos);
        }

        public bool IsShopAction()
        {
            return (type == ShopItemType.BattleshipRepair
                    || type == ShopItemType.OfficerHeal
                    || type == ShopItemType.SquadronRepair);
        }

        /// <summary>
        /// Returns null when there is no definition or the definition is not a prop.
        /// </summary>
        public IBattleshipProp GetBattleshipPropDefinition()
        {
            return definition as IBattleshipProp;
        }

        //  Serialization
        public Serialization.Exploration.SerializableShopItem ToSerializeData()
        {
            Serialization.Exploration.SerializableShopItem newSerializableShopItem = new Serialization.Exploration.SerializableShopItem();
            // Stores the id rather than the definition. Procedural officers and squadrons also
            // store their seed, both in genericOfficerSeed, so CreateFromData can rebuild the
            // identical unit.
            newSerializableShopItem.filterId = filterId;
            if (definition != null)
            {
                newSerializableShopItem.definitionId = (definition != null) ? definition.Id : null;
                if(definition is OfficerDefinition && (definition as OfficerDefinition).IsProcedural())
                {
                    newSerializableShopItem.genericOfficerSeed = (definition as OfficerDefinition).GenericSeed;
                }
                else if(definition is SquadronDefinition && (definition as SquadronDefinition).IsProcedural())
                {
                    newSerializableShopItem.genericOfficerSeed = (definition as SquadronDefinition).GenericSeed;
                }
            }
            newSerializableShopItem.stock = stock;
            // Stored as the enum's integer value, which CreateFromData casts back.
            newSerializableShopItem.type = (int)type;
            return newSerializableShopItem;
        }

        public static ShopItem CreateFromData(Serialization.Exploration.SerializableShopItem _serializedShopItem)
        {
            ShopItemType _type = (ShopItemType)_serializedShopItem.type;
            // The constructor leaves item null, so a loaded entry's Item is later derived from its
            // definition.
            ShopItem newLoadedShopItem = new ShopItem (_type, _serializedShopItem.stock, _serializedShopItem.filterId);
            if (_serializedShopItem.definitionId != null)
            {
                // A saved definition id is resolved only for unit types; for other types it is
                // ignored.
                DatabaseType? unitsDataBase = GetDatabaseTypeForUnit(_type);
                if (unitsDataBase.HasValue)
                {
                    GenericDatabase unitDataBase = GameConfig.Configuration.GameDefinitions.GetDatabase((DatabaseType)unitsDataBase);
                    newLoadedShopItem.definition = unitDataBase.GetGenericDefinition(_serializedShopItem.definitionId) as GenericDefinitionWithIcon;
                    if( newLoadedShopItem.definition is OfficerDefinition
                        && (newLoadedShopItem.definition as OfficerDefinition).IsProcedural())
                    {
                        // Rebuilds the procedural officer from the saved seed instead of keeping
                        // the database template; squadrons follow just below.
                        newLoadedShopItem.definition = (newLoadedShopItem.definition as OfficerDefinition)
                              .CreateRandomOfficerDefinition(_serializedShopItem.genericOfficerSeed);
                    }
                    else if (newLoadedShopItem.definition is SquadronDefinition
                           && (newLoadedShopItem.definition as SquadronDefinition).IsProcedural())
                    {
                        newLoadedShopItem.definition = (newLoadedShopItem.definition as SquadronDefinition)
                              .CreateRandomSquadronDefinition(_serializedShopItem.genericOfficerSeed);
                    }
                }
            }
            return newLoadedShopItem;
        }
    }
}
