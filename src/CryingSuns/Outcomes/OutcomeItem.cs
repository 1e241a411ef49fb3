/*
 * Describes one reward or penalty produced by an outcome. Each item has a type, a signed amount,
 * an optional database id and an additionalInformation string whose meaning depends on the type: a
 * procedural seed, a squadron index, an upgrade type name or fight data. The Definition property
 * resolves the id lazily through ComputeDefinition and caches it in the instance. ItemName,
 * ToString, GetIcon and EquivalentScrapValue all read through that property. GetFeedbackType rates
 * the item as positive, negative, warning or neutral, and ItemName can colour officer or squadron
 * names with that rating through WrapWithColorCode.
 */
using System;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using CryingSuns.Fight;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.Outcomes
{
    public struct OutcomeItem
    {
        public OutcomeItemType type;
        public int amount;
        public string id;
        public string additionalInformation;

        /// <summary>
        /// Cache filled by ComputeDefinition; stays null for types with no definition, such as
        /// HullChange, Scrap or Fuel. Because this is a struct, the cache lives only in the
        /// instance the lookup ran on, and copies taken before the first access start with it
        /// empty.
        /// </summary>
        private IDefinitionI18n definition;
        public IDefinitionI18n Definition
        {
            get
            {
                // Resolves on first access and later reads return the cached reference; a lookup
                // that produced null runs again on the next read, since ComputeDefinition only
                // returns early on a non-null cache.
                ComputeDefinition();
                return definition;
            }
        }

        public OutcomeItem(OutcomeItemType _type, int _amount, string _id = null, string _additionalInformation = null)
        {
            type = _type;
            amount = _amount;
            id = _id;
            additionalInformation = _additionalInformation;
            // Starts the cache empty so the first Definition read performs the database lookup.
            definition = null;
        }

        /// <summary>
        /// For resource types the sign of the amount decides: Fuel with amount 5 is Positive, while
        /// 0 or -5 is Negative because only amount &gt; 0 takes the good branch. AlertChange is
        /// inverted, so a rise of 2 is Negative and a drop is Positive. Types such as Officer or
        /// Upgrade are Positive whatever the amount.
        /// </summary>
        public OutcomeFeedbackType GetFeedbackType()
        {
            // Returned unchanged when an unlisted type reaches the default branch, after the
            // assertion reports it.
            OutcomeFeedbackType outcomeFeedbackType = OutcomeFeedbackType.Warning;
            OutcomeFeedbackType good = OutcomeFeedbackType.Positive;
            OutcomeFeedbackType bad = OutcomeFeedbackType.Negative;
            OutcomeFeedbackType warning = OutcomeFeedbackType.Warning;
            OutcomeFeedbackType neutral = OutcomeFeedbackType.None;
            switch (type)
            {
                case OutcomeItemType.Scrap:
                    outcomeFeedbackType = amount > 0 ? good : bad;
                    break;
                case OutcomeItemType.Fuel:
                    outcomeFeedbackType = amount > 0 ? good : bad;
                    break;
                case OutcomeItemType.Commando:
                    outcomeFeedbackType = amount > 0 ? good : bad;
                    break;
                case OutcomeItemType.Upgrade:
                    outcomeFeedbackType = good;
                    break;
                case OutcomeItemType.AlertChange:
                    outcomeFeedbackType = amount > 0 ? bad : good;
                    break;
                case OutcomeItemType.HullChange:
                    outcomeFeedbackType = amount > 0 ? good : bad;
                    break;
                case OutcomeItemType.BattleshipWeapon:
                    outcomeFeedbackType = good;
                    break;
                case OutcomeItemType.Officer:
                    outcomeFeedbackType = good;
                    break;
                case OutcomeItemType.Squadron:
                    outcomeFeedbackType = good;
                    break;
                case OutcomeItemType.WreckSquadron:
                    outcomeFeedbackType = warning;
                    break;
                case OutcomeItemType.HurtOfficer:
                    outcomeFeedbackType = warning;
                    break;
                case OutcomeItemType.KillOfficer:
                    outcomeFeedbackType = bad;
                    break;
                case OutcomeItemType.Fight:
                    outcomeFeedbackType = neutral;
                    break;
                case OutcomeItemType.Event:
                    outcomeFeedbackType = neutral;
                    break;
                case OutcomeItemType.HealOfficer:
                    outcomeFeedbackType = good;
                    break;
                case OutcomeItemType.HealSquadron:
                    outcomeFeedbackType = good;
                    break;
                case OutcomeItemType.AuxiliarySystem:
                    outcomeFeedbackType = good;
                    break;
                case OutcomeItemType.ScrapStolen:
                    outcomeFeedbackType = amount > 0 ? good : bad;
                    break;
                case OutcomeItemType.Quest:
                    outcomeFeedbackType = good;
                    break;
                default:
                    Assert.IsFalse(true, "Unimplemented feedback type of " + type);
                    break;
            }

            return outcomeFeedbackType;
        }

        /// <summary>
        /// Looks up the definition matching type and id and stores it in the cache; returns at once
        /// if something is already cached.
        /// </summary>
        public void ComputeDefinition()
        {
            if (definition != null) return;

            switch (type)
            {
                case OutcomeItemType.Officer:
                case OutcomeItemType.HurtOfficer:
                case OutcomeItemType.KillOfficer:
                case OutcomeItemType.HealOfficer:
                    OfficerDefinition officerDef = GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, id, GameConfig.ProdConfiguration);
                    if (officerDef == null)
                    {
                        Assert.IsNotNull(officerDef, $"Officer definition should be found using the outcome Item Id {id} (type {type})");
                        break;
                    }

                    // Procedural entries are not cached as they are but expanded with a seed read
                    // from additionalInformation.
                    if (officerDef.IsProcedural())
                    {
                        int officerSeed = 0;
                        // int.TryParse writes 0 into the seed on failure, so an unparsable string
                        // still yields a definition built from seed 0 once the assertion has
                        // fired.
                        if (!int.TryParse(additionalInformation, out officerSeed))
                            Assert.IsTrue(false, "Outcome type : " + type + " - Unable to parse officer seed from \"" + additionalInformation + "\"");
                        definition = officerDef.CreateRandomOfficerDefinition(officerSeed);;
                    }
                    else
                    {
                        definition = officerDef;
                    }
                    break;

                case OutcomeItemType.Squadron:
                    SquadronDefinition squadronDef = GameConfig.GetDefinition<SquadronDefinition>(DatabaseType.Squadrons, id, GameConfig.ProdConfiguration);
                    if (squadronDef == null)
                    {
                        Assert.IsNotNull(squadronDef, $"Squadron definition should be found using the outcome Item Id {id} (type {type})");
                        break;
                    }

                    // Same seed handling as for officers, producing a squadron definition.
                    if (squadronDef.IsProcedural())
                    {
                        int squadronSeed = 0;
                        if (!int.TryParse(additionalInformation, out squadronSeed))
                            Assert.IsTrue(false, "Outcome type : " + type + " - Unable to parse squadron seed from \"" + additionalInformation + "\"");
                        definition = squadronDef.CreateRandomSquadronDefinition(squadronSeed);
                    }
                    else
                    {
                        definition = squadronDef;
                    }
                    break;

                case OutcomeItemType.WreckSquadron:
                case OutcomeItemType.HealSquadron:
                    // Here additionalInformation holds an index into the player's current
                    // battleship squadrons, not a database id, so the definition comes from live
                    // game state. TryParse overwrites the -1 with 0 on failure, so an unparsable
                    // string resolves to the first squadron.
                    int targetSquadronIndex = -1;
                    if (!int.TryParse(additionalInformation, out targetSquadronIndex))
                        Assert.IsTrue(false, "Outcome type : " + type + " - Unable to parse squadron index from \"" + additionalInformation + "\"");

                    definition = GameState.PlayerState.Battleship.Squadrons[targetSquadronIndex].GetDefinition();
                    break;

                case OutcomeItemType.BattleshipWeapon:
                    // Weapons and auxiliary systems are cached straight from the database with no
                    // seed expansion; a failed lookup leaves the cache null, so it is tried again
                    // on the next access.
                    definition = GameConfig.GetDefinition<BattleshipWeaponDefinition>(DatabaseType.BattleshipWeapons, id, GameConfig.ProdConfiguration);
                    break;

                case OutcomeItemType.AuxiliarySystem:
                    definition = GameConfig.GetDefinition<AuxiliarySystemDefinition>(DatabaseType.AuxiliarySystems, id, GameConfig.ProdConfiguration);
                    break;

                case OutcomeItemType.HullChange:
                    //Do nothing
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Wraps text in a rich-text tag built from the feedback type's colour code, giving
        /// "&lt;color=" + code + "&gt;" + text + "&lt;/color&gt;". When the code is null or empty,
        /// the text is returned untouched.
        /// </summary>
        private string WrapWithColorCode(string _text, OutcomeFeedbackType _feedbackType)
        {
            string colorCode = _feedbackType.ToAlternativeTextColor();
            if (string.IsNullOrEmpty(colorCode))
            {
                return _text;
            }
            else
            {
                return "<color=" + colorCode + ">" + _text + "</color>";
            }
        }

        /// <summary>
        /// For Fight items additionalInformation carries the fight data rather than a seed or
        /// index; the assertion flags calls made on other types.
        /// </summary>
        public string GetFightData()
        {
            Assert.IsTrue(type == OutcomeItemType.Fight, "Should never call GetFightData for non fight outcome item");
            return additionalInformation;
        }

        /// <summary>
        /// Builds the display label. Officer and squadron branches put the localized short verb and
        /// " - " before the name for hurt, kill, heal or wreck types, and colour only the name. A
        /// plain Officer or Squadron gets the name alone. Types without their own branch, such as
        /// Scrap or Fuel, fall back to ToString.
        /// </summary>
        public string ItemName(OutcomeFeedbackType _feedbackType = OutcomeFeedbackType.None)
        {
            string itemName = "";

            if (type.IsOfficer())
            {
                string officerI18nName = (Definition as OfficerDefinition).I18nName;
                officerI18nName = WrapWithColorCode(officerI18nName, _feedbackType);

                switch (type)
                {
                    case OutcomeItemType.HurtOfficer:
                        itemName = i18n.t("cs.outcome.type.OfficerInjuredShort") + " - ";
                        break;
                    case OutcomeItemType.KillOfficer:
                        itemName = i18n.t("cs.outcome.type.OfficerKilledShort") + " - ";
                        break;
                    case OutcomeItemType.HealOfficer:
                        itemName = i18n.t("cs.outcome.type.OfficerHealedShort") + " - ";
                        break;
                }

                itemName += officerI18nName;
            }
            else if (type.IsSquadron())
            {
                string squadronI18nName = (Definition as SquadronDefinition).I18nName;
                squadronI18nName = WrapWithColorCode(squadronI18nName, _feedbackType);

                switch (type)
                {
                    case OutcomeItemType.WreckSquadron:
                        itemName = i18n.t("cs.outcome.type.SquadronWreckedShort") + " - ";
                        break;
                    case OutcomeItemType.HealSquadron:
                        itemName = i18n.t("cs.outcome.type.SquadronHealedShort") + " - ";
                        break;
                }

                itemName += squadronI18nName;
            }
            else if (type == OutcomeItemType.BattleshipWeapon)
            {
                itemName = (Definition as BattleshipWeaponDefinition).I18nName;
            }
            else if (type == OutcomeItemType.Upgrade)
            {
                // The title key is built from the upgrade type name held in additionalInformation;
                // an amount of 2 appends ": +2".
                string formattedAmount = ": +" + amount;
                itemName = i18n.t($"cs.upgrade.title.{additionalInformation}") + formattedAmount;
            }
            else if (type == OutcomeItemType.AlertChange)
            {
                // Negative amounts are negated so the text always shows a magnitude: -3 selects
                // the decrease key with AMOUNT "3". Zero also takes the decrease branch and shows
                // "0".
                if (amount > 0)
                    itemName = i18n.t("cs.outcome.type.AlertChange.increase", "AMOUNT", amount.ToString());
                else
                    itemName = i18n.t("cs.outcome.type.AlertChange.decrease", "AMOUNT", (-amount).ToString());
            }
            else if (type == OutcomeItemType.HullChange)
            {
                // Same magnitude handling as for alert changes: -10 selects the decrease key with
                // AMOUNT "10".
                if (amount > 0)
                    itemName = i18n.t("cs.outcome.type.HullChange.increase", "AMOUNT", amount.ToString());
                else
                    itemName = i18n.t("cs.outcome.type.HullChange.decrease", "AMOUNT", (-amount).ToString());
            }
            else if (type == OutcomeItemType.Quest)
            {
                itemName = i18n.t("cs.outcome.type.quest.added");
            }
            else
            {
                itemName = ToString();
            }

            return itemName;

        }

        /// <summary>
        /// Gives the localized type name, then the definition's name when an id is set and the
        /// definition resolves, otherwise the signed amount, for example "&lt;type name&gt;: +25".
        /// </summary>
        public override string ToString()
        {
            string result = type.I8nName() + ": ";
            if (!string.IsNullOrEmpty(id) && Definition != null)
            {
                result += Definition.I18nName;
            }
            else
            {
                result += AmountToString();
            }
            return result;
        }

        public string AmountToString()
        {
            // The sign is written explicitly because Math.Abs drops it: 25 gives "+25" and -25
            // gives "-25"; 0 takes the minus branch.
            return ((amount > 0) ? "+" : "-") + Math.Abs(amount);
        }

        /// <summary>
        /// The icon comes from the resolved definition for types whose definition carries one.
        /// Otherwise it comes from a prefab looked up by a key built from the type name (Fuel gives
        /// "OutcomeFuelIcon"), taking the sprite of its first Image in children. Types in neither
        /// group return null.
        /// </summary>
        public Sprite GetIcon()
        {
            Sprite icon = null;

            if (type.HasDefinitionWithIcon())
            {
                GenericDefinitionWithIcon definitionWithIcon = Definition as GenericDefinitionWithIcon;
                // The message reads the cached field, which the Definition call just above has
                // filled.
                Assert.IsNotNull(definitionWithIcon, "Unable to cast \"" + definition + "\" to GenericDefinitionWithIcon");
                icon = definitionWithIcon.Icon;
                return icon;

            }
            else if (type.IsInPrefabDatabase())
            {
                string definitionId = "Outcome" + type.ToString() + "Icon";
                var prefabDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, definitionId);
                if (prefabDef != null)
                {
                    icon = prefabDef.Prefab.GetComponentInChildren<UnityEngine.UI.Image>().sprite;
                }
                else
                {
                    Assert.IsFalse(true, "Icon not found for outcome type " + type);
                }

                return icon;
            }

            return null;
        }

        /// <summary>
        /// Converts the item to scrap as a per-unit value times amount. Definition-backed items are
        /// priced by the shop configuration, and upgrades by the average cost for the type in
        /// additionalInformation. The other types use the type's own rate for one unit, floored to
        /// an int: a rate of 1.7 floors to 1, so amount -40 gives -40.
        /// </summary>
        public int EquivalentScrapValue()
        {
            int value = 0;
            ShopConfiguration shopConfig = GameConfig.Configuration.ShopConfiguration;

            switch (type)
            {
                case OutcomeItemType.BattleshipWeapon:
                    value = shopConfig.GetBattleshipWeaponPrice(Definition as BattleshipWeaponDefinition);
                    break;

                case OutcomeItemType.Officer:
                    value = shopConfig.GetOfficerPrice(Definition as OfficerDefinition);
                    break;

                case OutcomeItemType.Squadron:
                    value = shopConfig.GetSquadronPrice(Definition as SquadronDefinition);
                    break;

                case OutcomeItemType.KillOfficer:
                    // Losing an officer counts as the negative of that officer's price, so the
                    // item lowers any summed value.
                    value = -shopConfig.GetOfficerPrice(Definition as OfficerDefinition);
                    break;

                case OutcomeItemType.AuxiliarySystem:
                    value = shopConfig.GetAuxiliarySystemPrice(Definition as AuxiliarySystemDefinition);
                    break;

                case OutcomeItemType.Upgrade:
                    value = (int)UpgradeModel.GetAverageUpgradeCostForType(additionalInformation);
                    break;

                case OutcomeItemType.Fuel:
                case OutcomeItemType.Scrap:
                case OutcomeItemType.Commando:
                case OutcomeItemType.Fight:
                case OutcomeItemType.Event:
                case OutcomeItemType.WreckSquadron:
                case OutcomeItemType.HurtOfficer:
                case OutcomeItemType.HullChange:
                case OutcomeItemType.HealOfficer:
                case OutcomeItemType.HealSquadron:
                case OutcomeItemType.AlertChange:
                case OutcomeItemType.ScrapStolen:
                case OutcomeItemType.Quest:
                    value = Mathf.FloorToInt(type.EquivalentScrapValue(1));
                    break;

                default:
                    // A type with no case here throws rather than silently counting as zero.
                    throw new Exception("unkown outcom item type" + type.ToString() + ", impossible to convert to scrap value");
            }

            return value * amount;
        }
    }
}
