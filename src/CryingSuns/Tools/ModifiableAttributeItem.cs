/*
 * Computes one attribute's current value from a base value and a list of modifiers, and raises
 * events when the value or the list changes. The modifiers live in an UpdatableList whose add and
 * remove events both call RefreshCurrentValue, so the cached currentValue follows list changes;
 * setting BaseValue refreshes as well. Update passes elapsed time down to the list. Because
 * modifiers are structs, ModifyModifier writes each edited copy back into the list before
 * refreshing.
 */
using System;
using UnityEngine;

namespace CryingSuns.Tools
{
    /*
     * A class representing a value with several modifiers, allowing an item
     * to determine temporary effects for an attribute.
     * An attribute within a ModifiableAttributes.
     */
    public class ModifiableAttributeItem<AttributeNameEnum> : IRemovableUpdatable
    {
        /* Events */

        public event UnityEngine.Events.UnityAction<ModifiableAttributeItem<AttributeNameEnum>, float> OnAttributeChanged;
        public event UnityEngine.Events.UnityAction<ModifiableAttributeItem<AttributeNameEnum>, AttributeModifier<AttributeNameEnum>> OnModifierAdded;
        public event UnityEngine.Events.UnityAction<ModifiableAttributeItem<AttributeNameEnum>, AttributeModifier<AttributeNameEnum>> OnModifierRemoved;
        public event UnityEngine.Events.UnityAction<IRemovableUpdatable> OnRemove;

        /* Properties */

        private UpdatableList modifiers = new UpdatableList();

        private AttributeNameEnum attributeName;
        private float baseValue;
        /// <summary>
        /// Cached result of RefreshCurrentValue, the only place that writes it.
        /// </summary>
        private float currentValue;

        /* Getters */

        public AttributeNameEnum AttributeName => attributeName;

        public float BaseValue { get => baseValue; set { baseValue = value; RefreshCurrentValue(); } }
        public float CurrentValue => currentValue;

        /// <summary>
        /// The item never asks to be taken out of an enclosing updatable list.
        /// </summary>
        bool IRemovableUpdatable.ShouldBeRemoved => false;
        void IRemovableUpdatable.CleanUponRemoval() { }

        public UpdatableList Modifiers => modifiers;

        /* Constructor */

        public ModifiableAttributeItem(AttributeNameEnum _attributeName, float _baseValue = 0f)
        {
            attributeName = _attributeName;
            baseValue = _baseValue;

            // Runs before the list events are hooked and with no listeners yet, so creation raises
            // no change event; with no modifiers the current value equals the base.
            RefreshCurrentValue();

            modifiers.OnUpdatableAdded += OnModifierAddedCb;
            modifiers.OnUpdatableRemoved += OnModifierRemovedCb;
        }

        /* Functions */

        public void RemoveModifier(string _key, object _source = null)
        {
            for(int i = 0; i < modifiers.Count; ++i)
            {
                AttributeModifier<AttributeNameEnum> modifier = (AttributeModifier<AttributeNameEnum>)(object)modifiers.GetAt(i);

                // A null _source matches every source; otherwise the sources must be the same
                // object.
                bool sourceMatch = (_source == null) || modifier.Source == _source;

                if (modifier.Key == _key && sourceMatch)
                {
                    modifiers.RemoveAt(i);
                    // Stepping back keeps the entry that slid into slot i from being skipped, so
                    // every match is removed, not only the first.
                    --i;
                }
            }
        }

        /*
         * _duration == -1 means a value that lasts infinitly
         */
        public void AddAttributeModifier(AttributeModifierType _type, float _value, string _key, object _source, float _duration = -1f, string _subKey = null)
        {
            // The new modifier already points at this item; the overload below sets it again for
            // modifiers built elsewhere.
            AddAttributeModifier(new AttributeModifier<AttributeNameEnum>(this, _type, _value, _key, _source, _duration, _subKey));
        }

        public void AddAttributeModifier(AttributeModifier<AttributeNameEnum> _modifier)
        {
            // Set on the parameter copy before it is stored, so the stored struct refers to this
            // item.
            _modifier.modifiedAttribute = this;
            modifiers.Add(_modifier);
        }

        public void OnModifierAddedCb(IUpdatable _modifier)
        {
            // Refreshing before the event lets listeners read the updated CurrentValue.
            RefreshCurrentValue();

            AttributeModifier<AttributeNameEnum> modifier = (AttributeModifier<AttributeNameEnum>)_modifier;
            OnModifierAdded?.Invoke(this, modifier);
        }

        public void OnModifierRemovedCb(IUpdatable _modifier)
        {
            RefreshCurrentValue();

            AttributeModifier<AttributeNameEnum> modifier = (AttributeModifier<AttributeNameEnum>)_modifier;
            OnModifierRemoved?.Invoke(this, modifier);
        }

        public bool HasModifierFrom(string _key, object _source = null)
        {
            for (int i = 0; i < modifiers.Count; ++i)
            {
                AttributeModifier<AttributeNameEnum> modifier = (AttributeModifier<AttributeNameEnum>)modifiers.GetAt(i);

                // The sub-key is ignored here; the first key and source match returns true.
                bool keyMatch = (modifier.Key == _key);
                bool sourceMatch = (_source == null) || modifier.Source == _source;

                if (keyMatch && sourceMatch)
                {
                    return true;
                }
            }

            return false;
        }

        public void RefreshCurrentValue()
        {
            float oldValue = CurrentValue;

            float currentMultiplier = 1f;
            float currentAdd = 0f;
            float currentSet = 0f;
            bool needsSet = false;

            foreach (var _modifier in modifiers)
            {
                var modifier = (AttributeModifier<AttributeNameEnum>)(IRemovableUpdatable)_modifier;

                switch (modifier.Type)
                {
                    case AttributeModifierType.Add:
                        currentAdd += modifier.Value;
                        break;

                    case AttributeModifierType.Multiply:
                        currentMultiplier *= modifier.Value;
                        break;

                    case AttributeModifierType.Set:
                        // With several Set modifiers, the last one in list order wins.
                        currentSet = modifier.Value;
                        needsSet = true;
                        break;
                }
            }

            if (needsSet)
            {
                currentValue = currentSet;
            }
            else
            {
                // Multiply applies to the base before adds: base 10, x1.5 and +2 give 17, while a
                // Set of 5 beside them gives 5. Kinds outside these three, such as AddBySeconds,
                // contribute nothing here.
                currentValue = (baseValue * currentMultiplier) + currentAdd;
            }

            // The event carries the old value; listeners read the new one from CurrentValue.
            if (oldValue != CurrentValue)
            {
                OnAttributeChanged?.Invoke(this, oldValue);
            }
        }

        /*
         * The function in charge of updating the modifiers and removed expired ones
         */
        public void Update(float _deltaTime)
        {
            modifiers.Update(_deltaTime);
        }

        public void ClearModifiers()
        {
            modifiers.Clear();
        }

        public void ClearTimedModifiers()
        {
            for(int i = 0; i < modifiers.Count; ++i)
            {
                var modifier = (AttributeModifier<AttributeNameEnum>)modifiers.GetAt(i);

                // A started timer marks a timed modifier; RemoveModifier then drops every entry
                // with the same key and source, timed or not.
                if (modifier.modifierTimer.IsInitialized)
                {
                    RemoveModifier(modifier.Key, modifier.Source);
                    // Removal may shrink the list by several entries, so the scan restarts at
                    // index 0 after the loop increment.
                    i = -1;
                }
            }
        }
        
        public void ModifyModifier(string _key, object _source, AttributeModifierType _type, float _value, float _duration = -1f, string _subKey = null)
        {
            bool modified = false;

            for (int i = 0; i < modifiers.Count; ++i)
            {
                AttributeModifier<AttributeNameEnum> modifier = (AttributeModifier<AttributeNameEnum>)modifiers.GetAt(i);

                bool sourceMatch = (_source == null) || modifier.Source == _source;

                // A null _subKey matches any sub-key, and every matching modifier is changed, not
                // only the first.
                if (modifier.Key == _key && (_subKey == null || modifier.SubKey == _subKey) && sourceMatch)
                {
                    modifier.Modify(_type, _value, _duration);
                    // The modifier is a copy; without this write-back the change would be lost.
                    modifiers[i] = modifier;
                    modified = true;
                }
            }

            if (!modified)
            {
                // Nothing matched, so a new modifier is added; that path refreshes through
                // OnModifierAddedCb when the list raises its add event.
                AddAttributeModifier(_type, _value, _key, _source, _duration, _subKey);
            }
            else
            {
                RefreshCurrentValue();
            }
        }
    }
}
