/*
 * Collects the OutcomeItems produced by an event, fight or expedition, together with a context and
 * an ids string. Within this struct, Add inserts items: stackable types fold into an existing
 * entry with the same additionalInformation, and other types are appended. The Has, Will and
 * Amount properties answer by scanning the list through Contains, GetFirst and GetAmount. Merge
 * combines results and joins their ids with "&". AdaptToPlayerSituation clamps losses and upgrades
 * to the player's state before Clean drops zero-amount items, and the EquivalentScrapValue methods
 * add up each item's scrap value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Outcomes
{
    [System.Serializable]
    public struct OutcomeResult
    {
        OutcomeContext outcomeResultContext;
        /// <summary>
        /// Can be null in a default-constructed instance, such as the one Merge starts from.
        /// OutcomeItems allocates it on demand, while NeedSummaryContent reads it directly and so
        /// creates nothing.
        /// </summary>
        List<OutcomeItem> outcomeItems;

        public bool HasResources
        {
            get
            {
                // Uses net totals, so a +10 entry and a -10 entry of the same resource cancel out
                // and count as none.
                return ScrapAmount != 0 || CommandosAmount != 0 || FuelAmount != 0;
            }
        }

        public bool HasInventory
        {
            get
            {
                return false;
            }
        }

        public bool HasGeneratedFight
        {
            get { return Contains(OutcomeItemType.Fight); }
        }

        public OutcomeItem? GeneratedFight
        {
            get { return GetFirst(OutcomeItemType.Fight); }
        }

        public bool HasGeneratedEvent
        {
            get { return Contains(OutcomeItemType.Event); }
        }

        /// <summary>
        /// GetFirst returns null when no Event item exists, and .Value then throws; check
        /// HasGeneratedEvent first.
        /// </summary>
        public string GeneratedEventId
        {
            get { return GetFirst(OutcomeItemType.Event).Value.id; }
        }

        public bool HasGeneratedWeapon
        {
            get { return Contains(OutcomeItemType.BattleshipWeapon); }
        }

        public bool HasGeneratedSquadron
        {
            get { return Contains(OutcomeItemType.Squadron); }
        }

        public bool HasUpgrade
        {
            get { return Contains(OutcomeItemType.Upgrade); }
        }

        public bool HasGeneratedOfficer
        {
            get { return Contains(OutcomeItemType.Officer); }
        }

        public bool HasAuxiliarySystems
        {
            get { return Contains(OutcomeItemType.AuxiliarySystem); }
        }

        public bool HasHullChange
        {
            get { return Contains(OutcomeItemType.HullChange); }
        }

        public bool WillHurtOfficers
        {
            get { return Contains(OutcomeItemType.HurtOfficer); }
        }

        public bool WillKillOfficers
        {
            get { return Contains(OutcomeItemType.KillOfficer); }
        }

        public bool WillHealOfficers
        {
            get { return Contains(OutcomeItemType.HealOfficer); }
        }

        public bool WillWreckSquadrons
        {
            get { return Contains(OutcomeItemType.WreckSquadron); }
        }

        public bool WillHealSquadrons
        {
            get { return Contains(OutcomeItemType.HealSquadron); }
        }

        public bool WillChangeAlert
        {
            get { return Contains(OutcomeItemType.AlertChange); }
        }

        public int AlertChangeAmount
        {
            get { return GetAmount(OutcomeItemType.AlertChange); }
        }

        public int ScrapAmount
        {
            get { return GetAmount(OutcomeItemType.Scrap); }
        }

        public int CommandosAmount
        {
            get { return GetAmount(OutcomeItemType.Commando); }
        }

        public int FuelAmount
        {
            get { return GetAmount(OutcomeItemType.Fuel); }
        }

        public bool Empty
        {
            get
            {
                return OutcomeItems.Count == 0;
            }
        }

        /// <summary>
        /// Identifier string for the result; merged results have their ids joined with "&amp;".
        /// </summary>
        public string Ids
        {
            get;
            private set;
        }

        public bool NeedSummaryContent
        {
            get
            {
                if(outcomeItems != null)
                {
                    foreach (OutcomeItem outcomeItem in outcomeItems)
                    {
                        if (outcomeItem.type.NeedSummaryContent())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns a copy whose scrap, fuel and commando totals have their signs flipped, so 30
        /// scrap becomes -30. A fresh list is needed because copying the struct copies only the
        /// list reference, and negating in place would also change this instance. A resource with
        /// no item gets a new one with amount 0 through SetAmount.
        /// </summary>
        public OutcomeResult InvertResources()
        {
            OutcomeResult result = this;
            result.outcomeItems = new List<OutcomeItem>();
            foreach (OutcomeItem outcomeItem in OutcomeItems)
            {
                result.Add(outcomeItem);
            }
            result.SetAmount(OutcomeItemType.Commando, -CommandosAmount);
            result.SetAmount(OutcomeItemType.Fuel, -FuelAmount);
            result.SetAmount(OutcomeItemType.Scrap, -ScrapAmount);
            return result;
        }

        public OutcomeContext OutcomeResultContext
        {
            get
            {
                return outcomeResultContext;
            }
        }

        public  OutcomeResult(OutcomeContext _outcomeResultContext)
        {
            outcomeResultContext = _outcomeResultContext;
            outcomeItems = new List<OutcomeItem>();
            Ids = null;
        }

        /// <summary>
        /// Creates the list lazily so a default struct can be used; the new list is stored in
        /// whichever copy the getter was called on.
        /// </summary>
        public List<OutcomeItem> OutcomeItems
        {
            get
            {
                if(outcomeItems == null)
                {
                    outcomeItems = new List<OutcomeItem>();
                }
                return outcomeItems;
            }
        }

        public void SetId(string _newId)
        {
            Ids = _newId;
        }

        public bool Contains(OutcomeItemType _type)
        {
            return GetFirst(_type) != null;
        }

        /// <summary>
        /// Zero-based: returns the list index of the _nth item of the type, or -1.
        /// additionalInformation is compared only when _additionalInfo is non-empty. Example: with
        /// items [Scrap, Fuel, Scrap], asking for Scrap with _nth 1 returns 2.
        /// </summary>
        public int GetNthIndex(OutcomeItemType _type, int _nth, string _additionalInfo = null)
        {
            int result = -1;
            int i = 0;
            bool hasAdditionalInfo = !string.IsNullOrEmpty(_additionalInfo);
            for (int outcomeIndex = 0; outcomeIndex < OutcomeItems.Count; ++outcomeIndex)
            {
                OutcomeItem currentOutComeItem = OutcomeItems[outcomeIndex];
                if (currentOutComeItem.type == _type && (!hasAdditionalInfo || currentOutComeItem.additionalInformation == _additionalInfo))
                {
                    if (_nth == i)
                    {
                        result = outcomeIndex;
                        break;
                    }
                    else
                    {
                        ++i;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clamps the result to the player's state. A resource loss cannot exceed what the player
        /// holds: holding 20 scrap, -50 becomes max(-50, -20) = -20. An upgrade amount cannot
        /// exceed the upgrades left to reach the maximum for its type: 3 requested with 1 left
        /// becomes 1. Items that end at zero are then removed by Clean.
        /// </summary>
        public void AdaptToPlayerSituation()
        {
            for (int i = 0; i < OutcomeItems.Count; i++)
            {
                OutcomeItem item = OutcomeItems[i];
                if (item.type.IsResource())
                {
                    int amountOfSomeResourcesOnPlayer = GameState.PlayerState.GetAmount(OutcomeItems[i].type);
                    item.amount = Mathf.Max(item.amount, -amountOfSomeResourcesOnPlayer);
                }

                PlayerStatus.UpgradeType upgradeTypeFound;
                // The upgrade type name is parsed ignoring case; a name that does not parse leaves
                // the amount as it is.
                if (item.type == OutcomeItemType.Upgrade && Enum.TryParse(item.additionalInformation, true, out upgradeTypeFound))
                {
                    int maximumUpgradesForUpgradeType = GameState.PlayerState.Battleship.UpgradeModel.GetNumberOfUpgradesToReachMax(upgradeTypeFound);
                    int maximumUpgradesToAdd = Mathf.Min(item.amount, maximumUpgradesForUpgradeType);
                    item.amount = maximumUpgradesToAdd;
                }

                // OutcomeItem is a struct, so the changed copy must be written back into the list.
                OutcomeItems[i] = item;
            }

            Clean();
        }

        public int GetFirstIndex(OutcomeItemType _type, string _additionalInfo = null)
        {
            return GetNthIndex(_type, 0, _additionalInfo);
        }

        public OutcomeItem? GetNth(OutcomeItemType _type, int _nth)
        {
            int index = GetNthIndex(_type, _nth);
            OutcomeItem? result = null;
            if(index >= 0)
            {
                result = OutcomeItems[index];
            }
            return result;
        }

        public OutcomeItem? GetFirst(OutcomeItemType _type)
        {
            return GetNth(_type, 0);
        }

        public int GetItemCount(OutcomeItemType _type)
        {
            int count = 0;
            foreach(OutcomeItem item in OutcomeItems)
            {
                if (item.type == _type)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetAmount(OutcomeItemType _type)
        {
            int amount = 0;
            foreach (OutcomeItem item in OutcomeItems)
            {
                if (item.type == _type)
                {
                    amount += item.amount;
                }
            }
            return amount;
        }

        /// <summary>
        /// Overwrites the amount of the first item of the type instead of adding to it, and later
        /// items of that type keep their amounts. With no match, a new item with that amount is
        /// added.
        /// </summary>
        public void SetAmount(OutcomeItemType _type, int _amount)
        {
            bool wasFound = false;
            for(int i = 0; i < OutcomeItems.Count; ++i)
            {
                if(OutcomeItems[i].type == _type)
                {
                    wasFound = true;
                    OutcomeItem item = OutcomeItems[i];
                    item.amount = _amount;
                    OutcomeItems[i] = item;
                    break;
                }
            }

            if(!wasFound)
            {
                Add(_type, _amount);
            }
        }

        public static OutcomeResult Merge(params OutcomeResult[] _results)
        {
            return Merge(_results, null);
        }

        /// <summary>
        /// Takes the first result's context and merges every result's items and ids in order. A
        /// non-empty _ids replaces the joined ids. With an empty sequence the context stays at the
        /// enum's default value.
        /// </summary>
        public static OutcomeResult Merge(IEnumerable<OutcomeResult> _results, string _ids = null)
        {
            OutcomeResult mergedOutcomeResult = new OutcomeResult();
            OutcomeContext? mergedOutcomeContext = null;
            foreach (OutcomeResult result in _results)
            {
                if (mergedOutcomeContext == null)
                {
                    mergedOutcomeContext = result.OutcomeResultContext;
                    mergedOutcomeResult.outcomeResultContext = mergedOutcomeContext.Value;
                }
                else if (mergedOutcomeContext.Value != result.OutcomeResultContext)
                {
                    mergedOutcomeResult.outcomeResultContext = OutcomeContext.Unknown;
                }
                mergedOutcomeResult.Merge(result);
            }

            if (!string.IsNullOrEmpty(_ids))
            {
                mergedOutcomeResult.Ids = _ids;
            }

            if(mergedOutcomeContext.HasValue)
            {
                mergedOutcomeResult.outcomeResultContext = mergedOutcomeContext.Value;
            }

            return mergedOutcomeResult;
        }

        public override string ToString()
        {
            string result = "";
            foreach(OutcomeItem item in OutcomeItems)
            {
                result += item.ToString() + "\n";
            }
            // TrimEnd drops the newline after the last item.
            return result.TrimEnd();
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift items that are still to be checked.
        /// </summary>
        public void Clean()
        {
            for(int outcomeItemIndex = OutcomeItems.Count - 1; outcomeItemIndex >= 0; --outcomeItemIndex)
            {
                if(OutcomeItems[outcomeItemIndex].amount == 0)
                {
                    OutcomeItems.RemoveAt(outcomeItemIndex);
                }
            }
        }

        public void Merge(OutcomeResult _outcomeToMerge)
        {
            foreach (OutcomeItem item in _outcomeToMerge.OutcomeItems)
            {
                Add(item);
            }

            // Ids are joined with "&", so merging "b" into "a" gives "a&b"; when this side is
            // empty it takes the other's ids without a separator.
            if (!string.IsNullOrEmpty(_outcomeToMerge.Ids))
            {
                if (!string.IsNullOrEmpty(Ids))
                {
                    Ids += "&" + _outcomeToMerge.Ids;
                }
                else
                {
                    Ids += _outcomeToMerge.Ids;
                }
            }
        }

        /// <summary>
        /// Adds a negated amount, so for stackable types it reduces the existing entry and for
        /// others it appends a negative item.
        /// </summary>
        public void Substract(OutcomeItemType _type, int _amount = 1, string _additionnalId = null)
        {
            Add(_type, -_amount, _additionnalId);
        }

        /// <summary>
        /// Matches on the item's id, not on additionalInformation; a null _additionnalId removes
        /// only items of that type whose id is null.
        /// </summary>
        public void Remove(OutcomeItemType _type, string _additionnalId = null)
        {
            for (int i = OutcomeItems.Count - 1; i >= 0; --i)
            {
                if (OutcomeItems[i].type == _type && OutcomeItems[i].id == _additionnalId)
                {
                    OutcomeItems.RemoveAt(i);
                }
            }
        }

        public void RemoveAllBut(OutcomeItemType _type)
        {
            for (int i = OutcomeItems.Count - 1; i >= 0; --i)
            {
                if (OutcomeItems[i].type != _type)
                {
                    OutcomeItems.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Signed sum over all items, so losses offset gains.
        /// </summary>
        public int EquivalentScrapValue()
        {
            int result = 0;
            foreach(OutcomeItem item in OutcomeItems)
            {
                result += item.EquivalentScrapValue();
            }

            return result;
        }

        /// <summary>
        /// Only items with a positive value count: items worth +50 and -30 give 50, not 20.
        /// </summary>
        public int PositiveOnlyEquivalentScrapValue()
        {
            int result = 0;
            foreach (OutcomeItem item in OutcomeItems)
            {
                if (item.EquivalentScrapValue() > 0)
                {
                    result += item.EquivalentScrapValue();
                }
            }

            return result;
        }

        public void Add(params OutcomeItem[] _itemsToAdd)
        {
            foreach (OutcomeItem item in _itemsToAdd)
            {
                Add(item.type, item.amount, item.id, item.additionalInformation);
            }
        }

        /// <summary>
        /// For stackable types, the entry with the same additionalInformation (or the first of the
        /// type when _additionalInfo is empty) gets the amounts summed, and its id and
        /// additionalInformation are replaced by the new ones. Non-stackable types always get a new
        /// entry built from a default item, so its definition cache starts empty.
        /// </summary>
        public void Add(OutcomeItemType _type, int _amount = 1, string _additionnalId = null, string _additionalInfo = null)
        {
            OutcomeItem existingOutcomeItem = new OutcomeItem();
            int index = -1;
            if (_type.IsStackable())
            {
                index = GetFirstIndex(_type, _additionalInfo);
                if (index >= 0)
                {
                    // Reads the field directly: GetFirstIndex has already gone through
                    // OutcomeItems, so the list exists here.
                    existingOutcomeItem = outcomeItems[index];
                }
            }

            existingOutcomeItem.amount += _amount;
            existingOutcomeItem.type = _type;
            existingOutcomeItem.id = _additionnalId;
            existingOutcomeItem.additionalInformation = _additionalInfo;


            if (index >= 0)
            {
                OutcomeItems[index] = existingOutcomeItem;
            }
            else
            {
                OutcomeItems.Add( existingOutcomeItem );
            }
        }
    }
}
