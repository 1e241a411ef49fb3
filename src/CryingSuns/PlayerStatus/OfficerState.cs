/*
 * Tracks one officer's life and injury state both in fights and outside them, built from an
 * OfficerDefinition and tied to a battleship through the base unit state. Injury has two stages:
 * the first Hurt marks the officer damaged, a second Hurt marks it dead, and Heal returns a
 * damaged officer to full life. Dropping to 0 life in DealDamages, or being put out of combat,
 * goes through Hurt, while Die goes straight to death. The selection and hover flags raise their
 * events only when the value changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using CryingSuns.Tools;
using CryingSuns.Expedition;
using CryingSuns.UI;
using CryingSuns.Tutorial;
using UnityEngine.Assertions;
using CryingSuns.Fight;

namespace CryingSuns.PlayerStatus
{
    /// <summary>
    /// Represents a state of an officer, during the combat or outside
    /// </summary>
    [Serializable]
    public class OfficerState : FleetUnitState, IHurtable, IOfficer, Fight.ISelectable, Tools.IHoverable
    {
        [SerializeField] private OfficerJob job;
        [SerializeField] private List<OfficerSkill> skills;

        private bool selected;
        private bool hovered;
        [SerializeField] private bool damaged;

        private OfficerDefinition definition;

        public OfficerJob Job { get { return job; } }
        public float Life { get; set; }
        public float MaxLife { get; set; }
        public List<OfficerSkill> Skills { get { return skills; } }
        public string OfficerCatchPhrase { get; private set; }
        public string OfficerWeight { get; private set; }
        public string OfficerHeight { get; private set; }
        public string OfficerAge { get; private set; }

        public string Name { get { return definition.I18nName; } }
        public float ActionSpeedFactor { get { return 1; } }

        public event UnityAction<Tools.IHoverable> OnHoveredChanged;
        public event UnityAction<OfficerState> OnDamaged;
        public event UnityAction<OfficerState> OnHealed;
        public event UnityAction<IHurtable> OnHealthChanged;
        public event UnityAction<IOfficer, float> OnLifeChanged;

        // IBattleShipProp
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (this.selected != value)
                {
                    this.selected = value;
                    if (OnSelectionChanged != null)
                        OnSelectionChanged(this);
                }
            }
        }
        public bool IsSelectable { get { return true; } }
        /// <summary>
        /// Officers never report a pending action, and the setter discards its value.
        /// </summary>
        public bool HasPendingAction { get { return false; } set { } }
        public event UnityAction<Fight.ISelectable> OnHasActionPendingChanged;
        public event UnityAction<Fight.ISelectable> OnSelectionChanged;

        public bool Hovered
        {
            get { return hovered; }
            set
            {
                if (this.hovered != value)
                {
                    this.hovered = value;
                    if (OnHoveredChanged != null)
                        OnHoveredChanged(this);
                }
            }
        }

        public bool Damaged { get { return damaged; } }
        public bool HasDied { get; private set; }
        
        public OfficerState(OfficerDefinition _officerDefinition, BattleshipState _bs) : base(_officerDefinition.Id, _bs)
        {
            definition = _officerDefinition;

            this.job = definition.Job;
            // Copies the definition's skills so AddSkill does not change the definition's list. A
            // damaged definition starts at HurtLife, while MaxLife is always FullLife.
            this.skills = new List<OfficerSkill>(definition.Skills);
            this.OfficerCatchPhrase = definition.CatchPhrase;
            this.OfficerWeight = definition.Weight;
            this.OfficerHeight = definition.Height;
            this.OfficerAge = definition.Age;
            this.damaged = definition.Damaged;
            this.Life = damaged ? definition.HurtLife : definition.FullLife;
            this.MaxLife = definition.FullLife;
        }

        public int GetIdentifierFromSkills()
        {
            return GetDefinition().GetIdentifierFromSkills();
        }

        public override GenericDefinition GetGenericDefinition()
        {
            return GetDefinition();
        }

        public OfficerDefinition GetDefinition()
        {
            return definition;
        }

        public bool HasSkill(OfficerSkill _skill)
        {
            return this.Skills.Contains(_skill);
        }

        /// <summary>
        /// Overridden so that leaving combat counts as an injury. Die calls the base method
        /// directly to skip this.
        /// </summary>
        public override void SetOutOfCombat()
        {
            Hurt();
        }

        public void Die()
        {
            this.HasDied = true;
            base.SetOutOfCombat();
        }

        public void DealDamages(int _amount)
        { 
            // Life is clamped at 0, and Hurt runs only when it reaches 0; OnHealthChanged fires on
            // every call. Example: 3 life and 5 damage gives -2, which is set to 0, and then Hurt
            // runs.
            Life -= _amount;
            if (Life <= 0)
            { 
                Life = 0;
                Hurt();
            } 
            if (OnHealthChanged != null)
                OnHealthChanged(this);
        }

        public void Hurt()
        { 
            // A first injury raises OnDamaged. An officer that is already damaged dies instead,
            // and OnDamaged is not raised for that death.
            if (!Damaged)
            {
                damaged = true;
                if (OnDamaged != null)
                    OnDamaged(this);
                if (GameState.IsInFight && this.Team == Team.player)
                {
                    TutorialController.TryStartTutorial(TutorialKey.officer_fight_hurt, 1);
                }
            }
            else { 
                HasDied = true; 
                if (GameState.IsInFight && this.Team == Team.player)
                {
                    TutorialController.TryStartTutorial(TutorialKey.officer_fight_death, 1);
                }
            }
            base.SetOutOfCombat();

            // Outside an expedition scene and outside a fight, an officer who is hurt but alive is
            // restored at once and comes back with HurtLife.
            if (!GameState.IsInScene(SceneName.Expedition) && !GameState.IsInFight && !this.HasDied)
            {
                this.Restore();
            }
        }

        public void Heal()
        {
            // Does nothing for an officer that is not damaged. OnHealthChanged is not raised here.
            if (Damaged)
            {
                damaged = false;
                Life = definition.FullLife;
                if (OnHealed != null)
                    OnHealed(this);
            }
        }

        public void AddSkill(OfficerSkill _newSkill)
        {
            // Skips a skill the officer already has, so skills added here never create duplicates.
            if (!HasSkill(_newSkill))
            {
                Skills.Add(_newSkill);
            }
        }

        public override string ToString()
        {
            return definition.I18nNameKey + "[" + skills.ToString(false, ",") + "]";
        }

        public override void Restore()
        {
            // Restore must not be called on a dead officer. Life comes back as HurtLife or
            // FullLife depending on the damaged flag.
            Assert.IsFalse(HasDied, "you DONT restore a dead hero bro");
            base.Restore();
            Life = Damaged ? definition.HurtLife : definition.FullLife;
        }
    }
}
