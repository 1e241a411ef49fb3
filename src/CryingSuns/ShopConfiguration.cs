/*
 * Holds the shop's tunable costs, stock counts and price curves, and turns a ShopItem into a scrap
 * price, a resale price or a stock count. GetShopItemScrapPrice dispatches on the item type.
 * Flat-priced items return their cost field. Officers, squadrons, auxiliary systems and battleship
 * weapons parse a "tier" tag from their definition and feed it into a linear base-plus-per-tier
 * formula. GetResalableItemPrice reuses those tiered prices scaled by ResaleFactor, and officer
 * prices also read the officer configuration through GameConfig for the golden-boy multiplier.
 */
using System;
using UnityEngine;
using CryingSuns.PlayerStatus;
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.Outcomes;
using UnityEngine.Assertions;

namespace CryingSuns
{
    [Serializable]
    public class ShopConfiguration
    {
        [SerializeField] int fuelCost = 17;
        public int FuelCost => fuelCost;
        [SerializeField] int fuelStock = 5;
        public int FuelStock => fuelStock;

        [SerializeField] int commandoCost = 14;
        public int CommandoCost => commandoCost;
        [SerializeField] int commandoStock = 10;
        public int CommandoStock => commandoStock;

        [SerializeField] int battleshipRepairCost = 50;
        public int BattleshipRepairCost => battleshipRepairCost;
        [SerializeField] int battleshipRepairStock = 1;
        public int BattleshipRepairStock => battleshipRepairStock;

        [SerializeField] int squadronRepairCost = 10;
        public int SquadronRepairCost => squadronRepairCost;

        /// <summary>
        /// This is added once per squadron tier to squadronRepairCost, so with the defaults
        /// repairing a tier 2 squadron costs 10 + 10 × 2 = 30.
        /// </summary>
        [SerializeField] int squadronRepairCostPerTier = 10;
        public int SquadronRepairCostTier => squadronRepairCostPerTier;

        [SerializeField] int squadronRepairStock = 2;
        public int SquadronRepairStock => squadronRepairStock;

        [SerializeField] int differentBuyableSquadronTypeGuaranteed = 2;
        public int DifferentBuyableSquadronTypeGuaranteed => differentBuyableSquadronTypeGuaranteed;

        [SerializeField] int differentBuyableWeaponTypeGuaranteed = 2;
        public int DifferentBuyableWeaponTypeGuaranteed => differentBuyableWeaponTypeGuaranteed;
                                        
        [SerializeField] int officerHealCost = 100;
        public int OfficerHealCost => officerHealCost;
        [SerializeField] int officerHealStock = 2;
        public int OfficerHealStock => officerHealStock;

        /// <summary>
        /// Evaluated on every read: it looks up the outcome definition keyed "scrap-m" through
        /// GameConfig and asks for its average scrap value with argument 1, and nothing is cached.
        /// </summary>
        public float TurnScrapEquivalence
        {
            get => GameConfig.GetDefinition<OutcomeDefinition>(DatabaseType.Outcomes, "scrap-m").GetAverageEquivalentScrapValue(1);
        }

        #region ShopConfig Token
        [SerializeField] int officerBasePrice = 100;
        public int OfficerBasePrice => officerBasePrice;
        [SerializeField] int officerPricePerTier = 50;
        public int OfficerPricePerTier => officerPricePerTier;

        [SerializeField] int battleshipWeaponBasePrice = 50;
        /// <summary>
        /// These two fields have no public property and are read only by GetBattleshipWeaponPrice.
        /// </summary>
        [SerializeField] int battleshipWeaponPriceByTier = 80;

        [SerializeField] int squadronBasePrice = 50;
        public int SquadronBasePrice => squadronBasePrice;
        [SerializeField] int squadronPriceByTier = 80;
        public int SquadronPriceByTier => squadronPriceByTier;
        /// <summary>
        /// GetSquadronPrice adds this flat surcharge to squadrons tagged "improved".
        /// </summary>
        [SerializeField] int squadronProtoTypePrice = 15;
        public int SquadronProtoTypePrice => squadronProtoTypePrice;
        #endregion

        [SerializeField] int auxiliarySystemBasePrice = 100;
        public int AuxiliarySystemBasePrice => auxiliarySystemBasePrice;
        [SerializeField] int auxiliarySystemPricePerTier = 100;
        public int AuxiliarySystemPricePerTier => auxiliarySystemPricePerTier;

        [SerializeField]
        float resaleFactor = 0.5f;
        public float ResaleFactor => resaleFactor;

        [SerializeField]
        float expensiveShopBuyFactor = 1.5f;
        public float ExpensiveShopBuyFactor => expensiveShopBuyFactor;

        [SerializeField]
        float expensiveShopResaleFactor = 0.75f;
        public float ExpensiveShopResaleFactor => expensiveShopResaleFactor;

        #region Prices And Resale

        /// <summary>
        /// Each tiered case casts Definition with as, so the definition must be of the matching
        /// type; any type without a case asserts and costs 0.
        /// </summary>
        public int GetShopItemScrapPrice(ShopItem _shopItem)
        {
            switch (_shopItem.type)
            {
                case ShopItemType.Fuel:
                    return FuelCost;
                case ShopItemType.Officer:
                    return GetOfficerPrice(_shopItem.Definition as OfficerDefinition);
                case ShopItemType.Squadron:
                    return GetSquadronPrice(_shopItem.Definition as SquadronDefinition);
                case ShopItemType.Commandos:
                    return CommandoCost;
                case ShopItemType.OfficerHeal:
                    return OfficerHealCost;
                case ShopItemType.SquadronRepair:
                    // A repair is priced by the tier of the squadron being repaired, read through
                    // GetSquadronTier.
                    return SquadronRepairCost + SquadronRepairCostTier * GetSquadronTier(_shopItem.Definition as SquadronDefinition);
                case ShopItemType.BattleshipRepair:
                    return BattleshipRepairCost;
                case ShopItemType.AuxiliarySystem:
                    return GetAuxiliarySystemPrice(_shopItem.Definition as AuxiliarySystemDefinition);
                case ShopItemType.BattleshipWeapon:
                    return GetBattleshipWeaponPrice(_shopItem.Definition as BattleshipWeaponDefinition);
                default:
                    Assert.IsTrue(false, "BuyableType scrap price not implemented for " + _shopItem.type);
                    return 0;
            }
        }

        /// <summary>
        /// Only the four tiered item types resell; any other type logs a warning and returns 0. The
        /// scaled price is floored, so 75.5 becomes 75.
        /// </summary>
        public int GetResalableItemPrice(ShopItem _shopItem)
        {
            float price = 0;
            GenericDefinitionWithIcon def = _shopItem.Definition;
            switch (_shopItem.type)
            {
                case ShopItemType.Officer:
                    price = GetOfficerPrice(def as OfficerDefinition) * ResaleFactor;
                    break;
                case ShopItemType.Squadron:
                    price = GetSquadronPrice(def as SquadronDefinition) * ResaleFactor;
                    break;
                case ShopItemType.AuxiliarySystem:
                    price = GetAuxiliarySystemPrice(def as AuxiliarySystemDefinition) * ResaleFactor;
                    break;
                case ShopItemType.BattleshipWeapon:
                    price = GetBattleshipWeaponPrice(def as BattleshipWeaponDefinition) * ResaleFactor;
                    break;
                default:
                    Debug.LogWarning("Resale price not included");
                    break;
            }
            return Mathf.FloorToInt(price);
        }

        /// <summary>
        /// Parses the "tier" tag with int.Parse, which throws on non-numeric text; a missing tag
        /// falls back to tier 0 after the assertion. The tier price is then multiplied by the
        /// golden-boy factor for officers with that ability and by 1 otherwise, so with the
        /// defaults a tier 3 golden boy costs 4 × (100 + 50 × 2) = 800.
        /// </summary>
        public int GetOfficerPrice(OfficerDefinition _def)
        {
            string tierString = _def.GetTagValue("tier");
            Assert.IsNotNull(tierString, "Officer doesn't have a tier tag " + _def);
            int tier = 0;
            if (tierString != null)
            {
                tier = int.Parse(tierString);
            }
            return Mathf.CeilToInt((_def.OfficerAbillity == OfficerAbilityType.goldenBoy ? GameConfig.Configuration.OfficerConfiguration.SpecialistOfficerGoldenBoyPriceFactor : 1) * GetOfficerPrice(tier));
        }

        /// <summary>
        /// The price is linear in the tier, 100 + 50 × (tier − 1) with the defaults: tier 1 costs
        /// the base price, and a tier 0 from a missing tag drops to 50.
        /// </summary>
        public int GetOfficerPrice(float _tier)
        {
            return Mathf.FloorToInt(OfficerBasePrice + officerPricePerTier * (_tier - 1));
        }

        /// <summary>
        /// Reads the tier the same way as the officer overload; with the defaults tier 3 costs 100
        /// + 100 × 2 = 300, and tier 0 costs 0.
        /// </summary>
        public int GetAuxiliarySystemPrice(AuxiliarySystemDefinition _def)
        {
            string tierString = _def.GetTagValue("tier");
            Assert.IsNotNull(tierString, "Auxiliary System doesn't have a tier tag " + _def);
            int tier = 0;
            if (tierString != null)
            {
                tier = int.Parse(tierString);
            }
            return GetAuxiliarySystemPrice(tier);
        }

        public int GetAuxiliarySystemPrice(int _tier)
        {
            return Mathf.FloorToInt(AuxiliarySystemBasePrice + AuxiliarySystemPricePerTier * (_tier - 1));
        }

        /// <summary>
        /// Unlike the other tag readers, this one raises a tag tier of 0, or a missing tag, to 1,
        /// so this overload never reaches the half-price branch of the float overload.
        /// </summary>
        public int GetBattleshipWeaponPrice(BattleshipWeaponDefinition _def)
        {
            string tierString = _def.GetTagValue("tier");
            Assert.IsNotNull(tierString, "Weapon doesn't have a tier tag " + _def);
            float tier = 0;
            if (tierString != null)
            {
                tier = int.Parse(tierString);
            }
            if (tier == 0)
            {
                tier = 1;
            }
            return GetBattleshipWeaponPrice(tier);
        }

        /// <summary>
        /// Tier 0 costs half the base price, rounded, so 50 × 0.5 = 25. Other tiers follow the
        /// linear curve, for example tier 3 costs 50 + 80 × 2 = 210.
        /// </summary>
        public int GetBattleshipWeaponPrice(float _tier)
        {
            int result;
            if (_tier == 0)
            {
                result = Mathf.RoundToInt(battleshipWeaponBasePrice * 0.5f);
            }
            else
            {
                result = Mathf.FloorToInt(battleshipWeaponBasePrice + battleshipWeaponPriceByTier * (_tier - 1));
            }
            return result;
        }

        /// <summary>
        /// With the defaults, an improved tier 2 squadron costs 50 + 80 × 1 + 15 = 145.
        /// </summary>
        public int GetSquadronPrice(SquadronDefinition _def)
        {
            int tier = GetSquadronTier(_def);
            int price = GetSquadronPrice(tier);
            if (_def.HasTag("improved"))
            {
                price += SquadronProtoTypePrice;
            }
            return price;
        }

        /// <summary>
        /// The squadron price and the squadron repair price both use this tier, and a missing tag
        /// gives 0.
        /// </summary>
        public int GetSquadronTier(SquadronDefinition _def)
        {
            string tierString = _def.GetTagValue("tier");
            Assert.IsNotNull(tierString, "Squadron doesn't have a tier tag " + _def);
            int tier = 0;
            if (tierString != null)
            {
                tier = int.Parse(tierString);
            }
            return tier;
        }

        public int GetSquadronPrice(float _tier)
        {
            return Mathf.FloorToInt(SquadronBasePrice + SquadronPriceByTier * (_tier - 1));
        }

        /// <summary>
        /// Only the five flat-priced services have a stock count; any other type asserts and
        /// returns 0.
        /// </summary>
        public int GetBuyableStock(ShopItemType _type)
        {
            switch (_type)
            {
                case ShopItemType.Fuel:
                    return FuelStock;
                case ShopItemType.Commandos:
                    return CommandoStock;
                case ShopItemType.BattleshipRepair:
                    return BattleshipRepairStock;
                case ShopItemType.SquadronRepair:
                    return SquadronRepairStock;
                case ShopItemType.OfficerHeal:
                    return OfficerHealStock;
                default:
                    Assert.IsTrue(false, "BuyableType stock not implemented for " + _type);
                    return 0;
            }
        }
        #endregion
    }
}
