/*
 * Tracks one commando's health: a name, a life total fixed at two, and a status worked out from
 * that life. Every damage application raises a health-changed event.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Expedition
{
    public class CommandoMember : IHurtable
    {
        #region properties

        public const int COMMANDO_MAX_LIFE = 2;

        public event UnityAction<IHurtable> OnHealthChanged;

        public string Name { get; private set; }
        public float Life { get; private set; }
        public float MaxLife { get; private set; }
        /// <summary>
        /// Worked out on every read. Full life is Healthy, any positive value below max is Injured,
        /// and zero or less is OutOfCombat; with max 2, life 1 gives Injured.
        /// </summary>
        public HurtableStatus Status
        {
            get
            {
                if (Life == MaxLife)
                {
                    return HurtableStatus.Healthy;
                }
                if (Life > 0)
                {
                    return HurtableStatus.Injured;
                }
                return HurtableStatus.OutOfCombat;
            }
        }
        #endregion properties


        public CommandoMember(string _name, HurtableStatus _status = HurtableStatus.Healthy)
        {
            Name = _name;

            MaxLife = COMMANDO_MAX_LIFE;
            Life = MaxLife;
        }

        /// <summary>
        /// Subtracts without clamping, so life can fall below zero, then tells listeners with this
        /// member as the hurt object.
        /// </summary>
        public void DealDamages(int _damages)
        {
            Life -= _damages;
            OnHealthChanged?.Invoke(this);
        }
    }
}
