/*
 * Keeps a set of modifiable attribute items indexed by their enum name and re-raises each item's
 * value, modifier-added and modifier-removed events with the attribute name in place of the item.
 * An attribute exists only after SetBaseValue or EnsureAttributeInitialization creates it. Most
 * lookups go through GetAttributeItem, which asserts the name is present and hands back null when
 * it is not, and callers then do nothing. Update forwards elapsed time to each item, and whole-set
 * helpers copy or remove modifiers between collections or walk every modifier with early exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
    public class ModifiableAttributes<AttributeNameEnum> : IRemovableUpdatable, IEnumerable<ModifiableAttributeItem<AttributeNameEnum>>
    {
        /* Events */

        public event UnityEngine.Events.UnityAction<AttributeNameEnum, float, float> OnAttributeChanged;
        public event UnityEngine.Events.UnityAction<AttributeNameEnum, AttributeModifier<AttributeNameEnum>> OnModifierAdded;
        public event UnityEngine.Events.UnityAction<AttributeNameEnum, AttributeModifier<AttributeNameEnum>> OnModifierRemoved;

        /* Properties */

        Dictionary<int, ModifiableAttributeItem<AttributeNameEnum>> attributesDict = new Dictionary<int, ModifiableAttributeItem<AttributeNameEnum>>();

        /* Getters */

        public bool ShouldBeRemoved => false;

        /* Events */

        public event UnityEngine.Events.UnityAction<IRemovableUpdatable> OnRemove;

        /* Setters */

        public void ClearValue(AttributeNameEnum _attributeName)
        {
            // (int)(object) unboxes the enum value, which works only for enums whose underlying
            // type is int; any other underlying type throws InvalidCastException. The item is
            // detached from the change relay before it is dropped.
            if(attributesDict.TryGetValue((int)(object)_attributeName, out ModifiableAttributeItem<AttributeNameEnum> item))
            {
                item.OnAttributeChanged -= OnAttributeChangedCb;
                // After removal GetValue on this name returns 0 until SetBaseValue creates the
                // attribute again.
                attributesDict.Remove((int)(object)_attributeName);
            }
        }

        public void SetBaseValue(AttributeNameEnum _attributeName, float _value)
        {
            if(attributesDict.TryGetValue((int)(object)_attributeName, out ModifiableAttributeItem<AttributeNameEnum> item))
            {
                // Setting BaseValue recomputes the value and may raise OnAttributeChanged through
                // the relay.
                item.BaseValue = _value;
            }
            else
            {
                // The constructor computes the value before the relays are hooked, so creating an
                // attribute raises no OnAttributeChanged.
                item = new ModifiableAttributeItem<AttributeNameEnum>(_attributeName, _value);
                item.OnAttributeChanged += OnAttributeChangedCb;
                item.OnModifierAdded += OnModifierAddedCb;
                item.OnModifierRemoved += OnModifierRemovedCb;
                attributesDict.Add((int)(object)_attributeName, item);
            }
        }

        public void SetBaseValue(AttributeNameEnum _attributeName, bool _value)
        {
            // Booleans are stored as 1 or 0, and GetBoolValue reads any nonzero value as true.
            SetBaseValue(_attributeName, _value ? 1f : 0f);
        }

        private void OnAttributeChangedCb(ModifiableAttributeItem<AttributeNameEnum> _item, float _previousValue)
        {
            // Old value first, new value second: raising the base from 10 to 12 with no modifiers
            // yields (name, 10, 12).
            OnAttributeChanged?.Invoke(_item.AttributeName, _previousValue, _item.CurrentValue);
        }

        private void OnModifierAddedCb(ModifiableAttributeItem<AttributeNameEnum> _item, AttributeModifier<AttributeNameEnum> _modifier)
        {
            OnModifierAdded?.Invoke(_item.AttributeName, _modifier);
        }

        private void OnModifierRemovedCb(ModifiableAttributeItem<AttributeNameEnum> _item, AttributeModifier<AttributeNameEnum> _modifier)
        {
            OnModifierRemoved?.Invoke(_item.AttributeName, _modifier);
        }

        public void EveryModifiersOf(AttributeNameEnum _attributeName, Predicate<AttributeModifier<AttributeNameEnum>> _checker)
        {
            var item = GetAttributeItem(_attributeName);
            if (item != null)
            {
                foreach (var modifier in item.Modifiers)
                {
                    // Stops at the first modifier the checker rejects, without reporting that back
                    // to the caller.
                    if (!_checker((AttributeModifier<AttributeNameEnum>)modifier))
                    {
                        return;
                    }
                }
            }
        }

        /* Getters */

        public float GetValue(AttributeNameEnum _attributeName, bool _baseValueOnly = false)
        {
            var item = GetAttributeItem(_attributeName);

            if (item != null)
            {
                return _baseValueOnly ? item.BaseValue : item.CurrentValue;
            }

            // Reached for a missing name, after the assertion in GetAttributeItem.
            return 0f;
        }

        public bool GetBoolValue(AttributeNameEnum _attributeName, bool _baseValueOnly = false)
        {
            var item = GetAttributeItem(_attributeName);

            if (item != null)
            {
                return _baseValueOnly ? (item.BaseValue != 0f) : (item.CurrentValue != 0f);
            }

            return false;
        }

        private ModifiableAttributeItem<AttributeNameEnum> GetAttributeItem(AttributeNameEnum _attributeName)
        {
            bool hasItem = attributesDict.TryGetValue((int)(object)_attributeName, out var item);

            // A missing name fails this assertion; when execution continues past it, the out
            // default, null, is returned.
            Assert.IsTrue(hasItem, "Trying to get a non existent attribute value: " + _attributeName);

            return item;
        }

        public bool HasInitializedValueFor(AttributeNameEnum _attributeName)
        {
            return attributesDict.ContainsKey((int)(object)_attributeName);
        }

        public void EnsureAttributeInitialization(AttributeNameEnum _attributeName, float _initValue = 0f)
        {
            if (!HasInitializedValueFor(_attributeName))
            {
                SetBaseValue(_attributeName, _initValue);
            }
        }

        /* Functions */

        public void AddModifier(string _key, object _source, AttributeNameEnum _attributeName, AttributeModifierType _type, float _value, float _duration = -1f, string _subKey = null)
        {
            // Modifiers are never added to a missing attribute, so the name must be initialized
            // first.
            var item = GetAttributeItem(_attributeName);

            if (item != null)
            {
                item.AddAttributeModifier(_type, _value, _key, _source, _duration, _subKey);
            }
        }

        public void AddModifier(string _key, object _source, AttributeNameEnum _attributeName, bool _newValue, float _duration = -1f, string _subKey = null)
        {
            var item = GetAttributeItem(_attributeName);

            if (item != null)
            {
                // A bool modifier is a Set of 1 or 0, which overrides every other modifier on the
                // attribute.
                item.AddAttributeModifier(AttributeModifierType.Set, _newValue ? 1f : 0f, _key, _source, _duration, _subKey);
            }
        }

        public void RemoveModifierFrom(string _key, AttributeNameEnum _attributeName, object _source = null)
        {
            var item = GetAttributeItem(_attributeName);

            if (item != null)
            {
                item.RemoveModifier(_key, _source);
            }
        }

        public void RemoveModifierFrom(string _key, object _source = null)
        {
            // Removes matching modifiers from every attribute; a null source matches any source.
            foreach(var item in attributesDict.Values)
            {
                item.RemoveModifier(_key, _source);
            }
        }

        public bool HasModifierFrom(string _key, object _source = null)
        {
            foreach (var item in attributesDict.Values)
            {
                if (item.HasModifierFrom(_key, _source))
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasModifier(string _key, object _source, AttributeNameEnum _attributeName)
        {
            // Checking presence first keeps a missing name from tripping the assertion.
            return HasInitializedValueFor(_attributeName) && GetAttributeItem(_attributeName).HasModifierFrom(_key, _source);
        }

        public void ModifyOrAddModifier(string _key, object _source, AttributeNameEnum _attributeName, AttributeModifierType _type, float _value, float _duration = -1f, string _subKey = null)
        {
            var item = GetAttributeItem(_attributeName);

            if (item != null)
            {
                // Changes every matching modifier, or adds a new one when none matches.
                item.ModifyModifier(_key, _source, _type, _value, _duration, _subKey);
            }
            else
            {
                AddModifier(_key, _source, _attributeName, _type, _value, _duration, _subKey);
            }
        }

        public void Update(float _deltaTime)
        {
            foreach (var attributeItem in attributesDict.Values)
            {
                attributeItem.Update(_deltaTime);
            }
        }

        public void ClearModifiers()
        {
            // The pooled list is handed back with Free at the end.
            List<ModifiableAttributeItem<AttributeNameEnum>> attributesToClear = PoolList<ModifiableAttributeItem<AttributeNameEnum>>.Reserve();

            attributesToClear.AddRange(attributesDict.Values); ;

            // Iterating a copy lets the loop write entries back into attributesDict without
            // enumerating the dictionary it changes.
            foreach (var attribute in attributesToClear)
            {
                attribute.ClearModifiers();
                attributesDict[(int)(object)attribute.AttributeName] = attribute;
            }

            PoolList<ModifiableAttributeItem<AttributeNameEnum>>.Free(attributesToClear);
        }

        public void ClearTimedModifiers()
        {
            foreach(var attribute in attributesDict.Values)
            {
                attribute.ClearTimedModifiers();
            }
        }

        public void CleanUponRemoval()
        {
            //nothing for the moment
        }

        public void AddModifiersFrom(ModifiableAttributes<AttributeNameEnum> _attributesToAddModifiersFrom)
        {
            foreach(var attribute in _attributesToAddModifiersFrom)
            {
                foreach(AttributeModifier<AttributeNameEnum> modifier in attribute.Modifiers)
                {
                    // Duration and sub-key are not copied, so each copy is permanent with no
                    // sub-key even when the source modifier was timed; each attribute must already
                    // exist here.
                    AddModifier(modifier.Key, modifier.Source, attribute.AttributeName, modifier.Type, modifier.Value);
                }
            }
        }

        public void RemoveModifiersFrom(ModifiableAttributes<AttributeNameEnum> _attributesModifierToRemove)
        {
            foreach (var attribute in _attributesModifierToRemove)
            {
                foreach (AttributeModifier<AttributeNameEnum> modifier in attribute.Modifiers)
                {
                    // Matches by key and source only, so any modifier here sharing both is
                    // removed, whatever its kind or value.
                    RemoveModifierFrom(modifier.Key, attribute.AttributeName, modifier.Source);
                }
            }
        }

        public void ForEachModifier(Predicate<AttributeModifier<AttributeNameEnum>> _cb)
        {
            bool keepGoing = true;

            foreach (var item in this)
            {
                foreach (AttributeModifier<AttributeNameEnum> modifier in item.Modifiers)
                {
                    // Returning false from the callback ends both loops at once.
                    keepGoing = _cb(modifier);

                    if (!keepGoing)
                    {
                        break;
                    }
                }

                if (!keepGoing)
                {
                    break;
                }
            }
        }

        /* Interface */

        public IEnumerator<ModifiableAttributeItem<AttributeNameEnum>> GetEnumerator()
        {
            // Items come out in dictionary order, not enum order.
            return attributesDict.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return attributesDict.Values.GetEnumerator();
        }
    }
}
