/*
 * Contract for something that can be damaged. DealDamages takes an int amount, Life and MaxLife
 * are floats, and OnHealthChanged passes the object itself.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Expedition
{
    public interface IHurtable
    {
        event UnityAction<IHurtable> OnHealthChanged;

        float Life { get; }
        float MaxLife { get; }
        string Name { get; }

        void DealDamages(int _amount);
    }
    }
