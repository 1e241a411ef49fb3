/*
 * Holds one squadron's state within a run: its definition, its owning battleship and whether it is
 * wrecked. Most stats are read straight from the SquadronDefinition. Life is the exception,
 * switching to a scaled wrecked value once the squadron is wrecked. Wrecking and unwrecking raise
 * OnWreckedChange, and leaving combat always goes through Wreck.
 */
using UnityEngine;
using UnityEngine.Events;
using CryingSuns.Fight;
using CryingSuns.Tutorial;
using CryingSuns.Tools.Audio;

namespace CryingSuns.PlayerStatus
{
    [System.Serializable]
    public class SquadronState : FleetUnitState, ISquadron
    {
        [SerializeField] private bool wrecked;

        private SquadronDefinition definition;

        public event UnityAction<SquadronState> OnWreckedChange;
        public event UnityAction<ISquadron, float> OnLifeChanged;

        public bool Wrecked
        {
            get { return wrecked; }
        }

        public bool Healing { get; set; }

        public float WreckedLife
        {
            // Example: a definition WreckedLife of 40 with a battleship WreckedLifeFactor of 0.5
            // gives 20.
            get => GetDefinition().WreckedLife * Battleship.WreckedLifeFactor;
        }

        public float Life
        {
            get => Wrecked ? WreckedLife : GetDefinition().Life;
        }

        public float LifeMax
        {
            get => GetDefinition().LifeMax;
        }

        public float Speed
        {
            get => GetDefinition().Speed;
        }

        public virtual float BaseSpeed
        {
            get => GetDefinition().Speed;
        }

        public float SkirmishDps
        {
            get => GetDefinition().SkirmishDps;
        }

        public float BaseSkirmishDps
        {
            get => GetDefinition().BaseSkirmishDps;
        }

        public float RangedDps
        {
            get => GetDefinition().RangedDps;
        }

        public float BaseRangedDps
        {
            get => GetDefinition().BaseRangedDps;
        }

        public float RangedDamage
        {
            get => GetDefinition().RangedWeapon != null ? GetDefinition().RangedWeapon.ProjectileData.damages : 0;
        }

        public float SkirmishDamage
        {
            get => GetDefinition().SkirmishWeapon != null ? GetDefinition().SkirmishWeapon.ProjectileData.damages : 0;
        }

        public bool IsBoosted
        {
            // True when any of speed, ranged DPS or skirmish DPS is above its base value. IsDown
            // is the mirror test, so both can be true when one stat rises and another falls. Here
            // BaseSpeed and Speed read the same definition value, so the speed term only differs
            // in a subclass that overrides BaseSpeed.
            get => BaseSpeed < Speed || BaseRangedDps < RangedDps || BaseSkirmishDps < SkirmishDps;
        }

        public bool IsDown
        {
            get => BaseSpeed > Speed || BaseRangedDps > RangedDps || BaseSkirmishDps > SkirmishDps;
        }

        public HcoSquadron GetHcoSquadron() => null;

        public bool IsDeactivated => false;

        public SquadronType Type => GetDefinition().Type;
        public int Tier => GetDefinition().Tier;

        public SquadronState(SquadronDefinition _squadronDef, BattleshipState _bs, bool _wrecked) : base(_squadronDef.Id, _bs)
        {
            definition = _squadronDef;
            wrecked = _wrecked;
        }

        public override GenericDefinition GetGenericDefinition()
        {
            return GetDefinition();
        }

        public SquadronDefinition GetDefinition()
        {
            return definition;
        }

        public override void SetOutOfCombat()
        {
            base.SetOutOfCombat();

            Wreck();

            // The destruction sound is triggered even when Wreck left the squadron intact.
            WwiseEventLinks.TriggerContextualLink(GetDefinition(), "destruction");
        }

        public void Wreck()
        {
            // During a fight, squadrons with the BasicTechnology ability are never wrecked.
            bool dontWreckSquadron = GameState.IsInFight && GetDefinition().Abilities.Contains(HcoAbilityName.BasicTechnology);

            // A squadron that is already wrecked is skipped, so OnWreckedChange fires once per
            // wreck.
            if (!Wrecked && !dontWreckSquadron)
            {
                wrecked = true;
                OnWreckedChange?.Invoke(this);
                // Only player squadrons wrecked during a fight try to start the squadron_wrecked
                // tutorial.
                if (GameState.IsInFight && this.Team == global::CryingSuns.PlayerStatus.Team.player)
                {
                    TutorialController.TryStartTutorial(TutorialKey.squadron_wrecked, 1f);
                }
            }
        }

        public void UnWreck()
        {
            // Unlike Wreck, this always raises the event, even when the squadron was not wrecked.
            wrecked = false;
            OnWreckedChange?.Invoke(this);
        }

        public override string ToString()
        {
            return GetDefinition().Id;
        }
    }
}
