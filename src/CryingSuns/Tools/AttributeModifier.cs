/*
 * Holds one modifier on one attribute item: a kind, a number, a key with an optional sub-key, a
 * source object used for matching, and an optional timer that ends it. The owning item's list
 * calls Update each tick, which advances the timer and, for AddBySeconds, grows the item's base
 * value. ShouldBeRemoved turns true once a started timer reaches its end. Because this is a
 * struct, a modifier read from a list is a copy, so changes made through Modify take effect only
 * once the copy is written back.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Tools
{
    /*
     * The item should be removed if shouldBeRemoved is true - but NOT OnRemove is invoked because we do not want the collection to delete it
     */
    public struct AttributeModifier<AttributeNameEnum> : IRemovableUpdatable
    {
        /* Properties */

        private AttributeModifierType type;
        private float value;
        private string key;
        private string subKey;
        /// <summary>
        /// Sources are compared by reference when modifiers are matched for removal, lookup or
        /// modification.
        /// </summary>
        private object source;

        public Timer modifierTimer;
        public ModifiableAttributeItem<AttributeNameEnum> modifiedAttribute;

        /* Getters */

        public AttributeModifierType Type => type;
        public float Value => value;
        public string Key => key;
        public string SubKey => subKey;
        public object Source => source;

        /// <summary>
        /// A modifier whose timer was never started, built with duration -1, is never reported as
        /// expired.
        /// </summary>
        public bool ShouldBeRemoved => modifierTimer.IsInitialized && modifierTimer.HasReachedEnd;

        /* Events */

        public event UnityEngine.Events.UnityAction<IRemovableUpdatable> OnRemove;

        /* Constructor */

        public AttributeModifier(
            ModifiableAttributeItem<AttributeNameEnum> _modifiedAttribute,
            AttributeModifierType _type,
            float _value,
            string _key,
            object _source,
            float _duration = -1f,
            string _subKey = null)
        {
            type = _type;
            value = _value;
            modifierTimer = new Timer();

            // -1 is the sentinel for an unlimited modifier; any other value, including 0, starts
            // the timer.
            if (_duration != -1f)
            {
                modifierTimer.Start(_duration);
            }

            key = _key;
            subKey = _subKey;
            source = _source;

            modifiedAttribute = _modifiedAttribute;

            // A struct constructor must assign every field, the event field included, before it
            // returns.
            OnRemove = null;
        }

        /*
         * The function used to update the modifier
         */
        public void Update(float _deltaTime)
        {
            modifierTimer.Update(_deltaTime);

            if (Type == (AttributeModifierType.AddBySeconds))
            {
                // Example: Value 2 over a 0.5 s tick raises the base by 1, and the BaseValue
                // setter makes the item recompute its current value. This works from a copy
                // because modifiedAttribute refers to the shared item object.
                modifiedAttribute.BaseValue += _deltaTime * Value;
            }
        }

        /* Interface IRemovableUpdatable */

        //Method invoked when an item is removed
        public void CleanUponRemoval() { }

        //Method used to print the modifier
        public override string ToString()
        {
            // Example: a timed Add modifier with key "shield", value 2, 3 s left of 5 prints
            // "AttributeModifier<Name>:Add#shield=2(3/5s)".
            string timerLeft = modifierTimer.IsInitialized ? "(" + modifierTimer.TimeLeft + "/" + modifierTimer.Duration + "s)" : "";
            return "AttributeModifier<"
                + typeof(AttributeNameEnum).Name
                + ">:" + type + "#" + key + "=" + value + timerLeft;
        }

        /* Functions */

        public void Modify(AttributeModifierType _type, float _value, float _duration)
        {
            type = _type;
            value = _value;
            
            if (_duration != -1f)
            {
                modifierTimer.Start(_duration);
            }
            else
            {
                // With -1 the running timer is paused rather than restarted, so the new values
                // hold until removal by key.
                modifierTimer.Pause();
            }
        }
    }
}
