/*
 * Holds a shop's item slots as a ScriptableObject definition and fills its unit slots by seeded
 * random generation. It also builds the list of the player's own gear offered for resale.
 * GenerateContent lets each slot generate itself, retrying each slot against an exclusion list and
 * the whole shop against squadron and weapon variety rules. Every ShopItem is bound back to this
 * shop through SetOwningShop, because its price getters read the suspicious-system factors here.
 * Buying or selling through an item calls RefreshResellingList, so the resale list keeps up with
 * the battleship. ToSerializableData and CreateFromData save and rebuild a runtime copy of a
 * database definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns
{
    [CreateAssetMenu(fileName = "BuyablePriceList", menuName = "Crying Suns/Items/Prices")]
    public class Shop : GenericDefinition
    {
        /// <summary>
        /// Runtime-only list rebuilt by RefreshResellingList. It is private without SerializeField,
        /// so Unity does not save it with the asset.
        /// </summary>
        private List<UI.IListItem> resalableShopItems = new List<UI.IListItem>();
        /// <summary>
        /// Designer-authored slots. Awake, AddItem, GenerateContent and CreateFromData each bind
        /// them to this shop.
        /// </summary>
        [SerializeField] private List<ShopItem> shopItems = new List<ShopItem>();
        [SerializeField][GenericDatabaseId(DatabaseType.Prefabs, true)] private string shopPrefabId;

        /// <summary>
        /// Definitions already chosen by earlier slots during one GenerateContent pass. It is
        /// cleared at the start of every pass.
        /// </summary>
        private List<GenericDefinition> definitionsToExclude = new List<GenericDefinition>();
        public bool                     IsContentGenerated { get; private set; }
        public string                   ShopName           => this.name;

        /// <summary>
        /// Only SetInSuspiciousSystem ever switches this on, and it drives both price factors.
        /// </summary>
        public bool IsInSuspiciousSystem { get; private set; }

        /// <summary>
        /// Database asset this runtime copy was made from. CreateFromData sets it, and item
        /// generation passes it on to the run-state lookups.
        /// </summary>
        public Shop originalDefinition;

        public List<UI.IListItem>   ResalableShopItems => resalableShopItems;
        public List<ShopItem>       ShopItems => shopItems;

        public string Type => GetTagValue("type");

        //Unity life cycle
        private void Awake()
        {
            // Binds the serialized slots when Unity creates this object, so that price getters
            // have an owning shop before any generation or purchase.
            foreach (ShopItem item in ShopItems)
            {
                item.SetOwningShop(this, originalDefinition);
            }
        }

        public void AddItem(ShopItem _item)
        {
            // Binding right after adding keeps every slot aware of its owning shop.
            ShopItems.Add(_item);
            _item.SetOwningShop(this, originalDefinition);
        }

        public ShopItem GetItem(int _itemIndex)
        {
            // There is no range check beyond the list's own, so an index outside
            // 0..GetItemCount()-1 throws ArgumentOutOfRangeException.
            return shopItems[_itemIndex];
        }

        public int GetItemCount()
        {
            return shopItems.Count;
        }

        public float GetBuyPriceFactor()
        {
            // Starts at 1, so a normal shop charges base prices. For example, with a configured
            // factor of 1.5, a base of 100 becomes 150 in a suspicious system.
            float factor = 1f;
            if (IsInSuspiciousSystem)
            {
                factor *= GameConfig.Configuration.ShopConfiguration.ExpensiveShopBuyFactor;
            }
            return factor;
        }

        public float GetResalePriceFactor()
        {
            float factor = 1f;
            // Same rule as the buy factor but using the resale multiplier. Outside a suspicious
            // system the result is exactly 1.
            factor = (IsInSuspiciousSystem ? factor * GameConfig.Configuration.ShopConfiguration.ExpensiveShopResaleFactor : factor);
            return factor;
        }

        public void SetInSuspiciousSystem()
        {
            IsInSuspiciousSystem = true;
        }

        public bool ContentIsFullyGenerated()
        {
            // Returns true for an empty shop, and false as soon as one unit slot still lacks a
            // definition.
            foreach(ShopItem item in shopItems)
            {
                if (!item.IsContentGenerated)
                {
                    return false;
                }
            }
            return true;
        }

        public void GenerateContent(Tools.SeededRandomizer _randomizer, int _numberOfGenerationTry = 0)
        {
            // Skips all work once the shop is generated and complete, so calling this again on a
            // visited shop keeps its stock.
            if(!IsContentGenerated || !ContentIsFullyGenerated())
            {
                // Reaching here with the flag set means the shop was marked generated while a unit
                // slot is still empty. The assertion reports it, and generation runs again.
                if(IsContentGenerated && !ContentIsFullyGenerated())
                {
                    UnityEngine.Assertions.Assert.IsTrue(false, "Shop content not fully generated !");
                }

                // Each pass rebuilds the exclusions from scratch, so a whole-shop retry is not
                // blocked by definitions picked in the failed pass.
                definitionsToExclude.Clear();
                foreach(ShopItem item in ShopItems)
                {
                    item.SetOwningShop(this, originalDefinition);
                    // Allows up to 10 draws per slot and stops at the first allowed result. After
                    // the tenth draw, the last result is kept even if it is not allowed.
                    int triesLeft = 10;
                    do
                    {
                        item.GenerateContent(_randomizer);
                        triesLeft -= 1;
                    } while (triesLeft > 0 && !GeneratedItemIsAllowed(item));
                    // Recorded once the slot settles, so later slots in this pass avoid it.
                    definitionsToExclude.Add(item.Definition);
                }
                
                // Regenerates every slot until the variety rules hold, with up to 10 nested
                // retries and so at most 11 passes. The last pass is kept whatever its result.
                if(_numberOfGenerationTry < 10 && !AreShopConstraintMet())
                {
                    GenerateContent(_randomizer, _numberOfGenerationTry + 1);
                }

                // Each nested retry starts while this is still false, so the guard above never
                // blocks it. The flag is set as the calls unwind.
                IsContentGenerated = true;
            }
        }

        private bool AreShopConstraintMet()
        {
            // Checks two variety rules in turn and returns at the first failure: first enough
            // distinct squadron types, then enough weapon categories.
            bool _areConstrainstMet = true;

            //Min squad type
            List<Fight.SquadronType> differentSquadTypeInShop = new List<Fight.SquadronType>();
            int amountOfBuyableSquadron = 0;
            foreach (ShopItem item in ShopItems)
            {
                if(item.type == ShopItemType.Squadron)
                {
                    // The count of this list is what the squadron guarantee below is tested
                    // against.
                    differentSquadTypeInShop.EAddUnique((item.Definition as Fight.SquadronDefinition).Type);
                    amountOfBuyableSquadron++;
                }
            }
            // Capped by how many squadrons are on offer. With a configured guarantee of 2, three
            // squadron slots need 2 types, one slot needs 1, and no slots need 0, so the rule
            // passes.
            int minCountSquadTypeGuaranteed = Mathf.Min(amountOfBuyableSquadron, GameConfig.Configuration.ShopConfiguration.DifferentBuyableSquadronTypeGuaranteed);
            _areConstrainstMet = differentSquadTypeInShop.Count >= minCountSquadTypeGuaranteed;

            if (!_areConstrainstMet)
                return _areConstrainstMet;
            //Min Weapon effect
            int notInDamageTypeWeaponCount = 0;
            int notNoDamageSpecialEffectTypeWeaponCount  = 0;
            int notAbleDamageBattleshipTypeWeaponCount   = 0;
            int allCategorieCount = 0;
            // Each weapon slot adds one to the total. It also adds one to each of three counters
            // whose flag its definition sets: multiple-target damage, no-damage special effect,
            // and able to damage a battleship. One weapon can count in several.
            foreach (ShopItem item in ShopItems)
            {
                if (item.type == ShopItemType.BattleshipWeapon)
                {
                    ++allCategorieCount;
                    Fight.BattleshipWeaponDefinition def = item.Definition as Fight.BattleshipWeaponDefinition;
                    if (def.IsMultipleTargetDamageWeapon)
                    {
                        ++notInDamageTypeWeaponCount; 
                    }
                    if (def.IsNoDamageSpecialEffectWeapon)
                    {
                        ++notNoDamageSpecialEffectTypeWeaponCount;
                    }
                    if (def.IsAbleToDamageBattleship)
                    {
                        ++notAbleDamageBattleshipTypeWeaponCount;
                    }
                }
            }
            // Number of those three categories that have at least one weapon, from 0 to 3.
            int typesPresent = (new List<int>
            {
                notInDamageTypeWeaponCount,
                notNoDamageSpecialEffectTypeWeaponCount,
                notAbleDamageBattleshipTypeWeaponCount
            }).Count(categoryQty => categoryQty != 0);
            // Example with a configured guarantee of 2: two weapons that only damage battleships
            // give 1 category against a minimum of min(2, 2) = 2, so the shop is regenerated. With
            // a single weapon slot, the minimum drops to 1.
            int minCountWeaponTypeGuaranteed = Mathf.Min(allCategorieCount, GameConfig.Configuration.ShopConfiguration.DifferentBuyableWeaponTypeGuaranteed);
            _areConstrainstMet = typesPresent >= minCountWeaponTypeGuaranteed;
            return _areConstrainstMet;
        }

        private bool GeneratedItemIsAllowed(ShopItem _item)
        {
            // An officer with the goldenBoy ability is never allowed. Any other item is rejected
            // only when its definition is the same instance as one already picked in this pass.
            bool _itemIsAllowed = !IsWantedOfficer(_item);
            foreach(GenericDefinition def in definitionsToExclude)
            {
                _itemIsAllowed = _item.Definition != def && !IsWantedOfficer(_item);
                if (!_itemIsAllowed)
                    break;
            }

            return _itemIsAllowed;
        }

        private bool IsWantedOfficer(ShopItem _item)
        {
            return _item.type == ShopItemType.Officer
                   && (_item.Definition as Fight.OfficerDefinition).OfficerAbillity == OfficerAbilityType.goldenBoy;
        }

        private bool DefinitionAreEquals (GenericDefinition _def1, GenericDefinition _def2)
        {
            bool _defAreEquals = false;
            if(_def1.Id == _def2.Id)
            {
                if(_def1 is Fight.OfficerDefinition)
                {
                    _defAreEquals = (_def1 as Fight.OfficerDefinition).GenericSeed == (_def2 as Fight.OfficerDefinition).GenericSeed;
                }
                else if(_def1 is Fight.SquadronDefinition)
                {
                    _defAreEquals = (_def1 as Fight.SquadronDefinition).GenericSeed == (_def2 as Fight.SquadronDefinition).GenericSeed;
                }
                else
                {   //Def is not procedural, two def with the same id are equals
                    _defAreEquals = true;
                }
            }
            return _defAreEquals;
        }

        public void RefreshResellingList()
        {
            // Rebuilt from scratch on each call, so the list order follows the battleship:
            // squadrons, weapons, officers, then auxiliary systems. Each becomes a one-unit item.
            resalableShopItems.Clear();
            PlayerStatus.BattleshipState battleship = GameState.PlayerState.Battleship;
            foreach (PlayerStatus.SquadronState _squad in battleship.Squadrons)
            {
                // Wraps the player's owned state object itself, so Sell can later remove exactly
                // that object.
                ShopItem item = new ShopItem(_squad, ShopItemType.Squadron, 1);
                item.SetOwningShop(this, originalDefinition);
                resalableShopItems.Add(item);
            }
            foreach (PlayerStatus.BattleshipWeaponState _weapon in battleship.Weapons)
            {
                ShopItem item = new ShopItem(_weapon, ShopItemType.BattleshipWeapon, 1);
                item.SetOwningShop(this, originalDefinition);
                resalableShopItems.Add(item);
            }
            foreach(PlayerStatus.OfficerState _officer in battleship.Officers)
            {
                ShopItem item = new ShopItem(_officer, ShopItemType.Officer, 1);
                item.SetOwningShop(this, originalDefinition);
                resalableShopItems.Add(item);
            }
            foreach(PlayerStatus.AuxiliarySystem _auxSys in battleship.AuxiliarySystems)
            {
                ShopItem item = new ShopItem(_auxSys, ShopItemType.AuxiliarySystem, 1);
                item.SetOwningShop(this, originalDefinition);
                resalableShopItems.Add(item);
            }
        }

        public PrefabDefinition PickMiddleObjectPrefab()
        {
            // Resolves shopPrefabId in the Prefabs database at call time.
            return GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, shopPrefabId);
        }

        //  Serialization

        public Serialization.Exploration.SerializableShop ToSerializableData()
        {
            Serialization.Exploration.SerializableShop newSerializableShop = new Serialization.Exploration.SerializableShop();

            // Saves the database id rather than the asset, plus the runtime name and each slot in
            // list order, so that CreateFromData can rebuild the same copy.
            newSerializableShop.definitionId = Id;
            newSerializableShop.isContentGenerated = IsContentGenerated;
            newSerializableShop.name = this.name;            
            newSerializableShop.shopItems = new Serialization.Exploration.SerializableShopItem[ShopItems.Count];
            for (int i = 0; i < newSerializableShop.shopItems.Length; i++)
            {
                newSerializableShop.shopItems[i] = ShopItems[i].ToSerializeData();
            }
            return newSerializableShop;
        }

        public static Shop CreateFromData(Serialization.Exploration.SerializableShop _serializedShop)
        {
            // Clones the database asset so that runtime state such as the suspicious flag stays on
            // the copy, then swaps in the saved slots.
            Shop originalShop       = GameConfig.GetDefinition<Shop>(DatabaseType.Shops, _serializedShop.definitionId, GameConfig.Configuration);
            Shop newLoadedShop      = Instantiate(originalShop);
            newLoadedShop.originalDefinition = originalShop;
            newLoadedShop.name      = _serializedShop.name;
            newLoadedShop.shopItems = new List<ShopItem>(_serializedShop.shopItems.Length);
            foreach (var _serializedShopItem in _serializedShop.shopItems)
            {
                ShopItem _newLoadedItem = ShopItem.CreateFromData(_serializedShopItem);
                // Loaded items are bound to the new copy for pricing, and to the database asset
                // for generation lookups.
                _newLoadedItem.SetOwningShop(newLoadedShop, originalShop);
                newLoadedShop.shopItems.Add(_newLoadedItem);
            }
            //when loading refel should never regenerate.
            newLoadedShop.IsContentGenerated = _serializedShop.isContentGenerated || newLoadedShop.ContentIsFullyGenerated();
            return newLoadedShop;
        }
    }
}
