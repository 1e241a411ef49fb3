/*
 * Runs the squadron-room abilities of an officer. The squadron recycler works on a timer: when
 * CanDoRoomAction finds a fitting dead unit for the officer's team, DoRoomAutoAction places a
 * "recycling" cocoon on the grid cell nearest that unit. Rate-of-fire and speed boosts are added
 * to the battleship's squadrons in OnOfficerReady and removed in OnOfficerNotReady, and
 * IsBoostingSquadrons makes both calls repeatable. The mint killer subscribes to battlefield
 * creation events and to each friendly squadron's target and remove events. It keeps a fire-rate
 * modifier on those squadrons only while each one is engaged with an unwrecked squadron.
 */
using CryingSuns.Events;
using CryingSuns.PlayerStatus;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class OfficerActionOnSquadronRoom : OfficerAction
    {
        public override BattleshipRoom BattleshipRoom { get => PlayerStatus.BattleshipRoom.Squadrons; }

        /// <summary>
        /// Only the squadron recycler has an automatic action of its own. Other abilities count as
        /// having one only while the battleship has a critical effect on the squadron room.
        /// </summary>
        public override bool HasAutoAction
        {
            get
            {
                if (officer != null)
                {
                    switch (officer.OfficerAbilityType)
                    {
                        case OfficerAbilityType.squadronRecycler:
                            return true;
                    }

                    if (officer.BattleshipStateForFight != null)
                        if (officer.BattleshipStateForFight.HasCriticalEffect(null, BattleshipRoom) == true)
                            return true;
                }

                return false;
            }
        }

        public OfficerActionOnSquadronRoom(DeployableOfficer __officer) : base(__officer)
        {

        }

        /// <summary>
        /// The recycler waits the configured RecylerDelay. Every other ability, advancedDeployment
        /// included, keeps PositiveInfinity and so never fires on a timer.
        /// </summary>
        public override float GetRoomActionDelay()
        {
            var officerConfiguration = GameConfig.Configuration.OfficerConfiguration;

            float ret = float.PositiveInfinity;
            switch (officer.OfficerAbilityType)
            {
                case OfficerAbilityType.squadronRecycler:
                    ret = officerConfiguration.RecylerDelay;
                    break;
                case OfficerAbilityType.advancedDeployment:
                    break;
            }

            return ret;
        }

        public override bool CanDoRoomAction()
        {
            // Without a battlefield, and for any ability other than the recycler, this returns
            // false.
            if (Battlefield.HasInstance)
                switch (officer.OfficerAbilityType)
                {
                    case OfficerAbilityType.squadronRecycler:
                        // The player team passes 0.5 and every other team passes 0, with a minimum
                        // weight of 1. DoRoomAutoAction must pass the same two values so that it
                        // finds the same candidate this check approved.
                        float absMax = officer.Team == PlayerStatus.Team.player ? .5f : .0f;
                        int weightMin = 1;
                        return Battlefield.Instance.HasDeadHcoCandidate(absMax, weightMin, officer.Team);
                }

            return false;
        }

        /// <summary>
        /// Expects CanDoRoomAction to have returned true, because hcoDead and Battlefield.Instance
        /// are used without null checks.
        /// </summary>
        public override void DoRoomAutoAction()
        {
            switch (officer.OfficerAbilityType)
            {
                case OfficerAbilityType.squadronRecycler:
                    float absMax = officer.Team == PlayerStatus.Team.player ? .5f : .0f;
                    int weightMin = 1;
                    var hcoDead = Battlefield.Instance.GetLastHcoDeadWithin(absMax, weightMin, officer.Team);
                    // The cocoon goes on the grid cell nearest to where the dead unit was.
                    var cell = Battlefield.Instance.HexGrid.GetNearest(hcoDead.Position);
                    var hcoKraftCocoon = new HcoAbilityHolder(officer.Team, "recycling");
                    // The recycling ability takes its tier from the dead unit, so recycling a
                    // higher-tier unit gives a higher-tier cocoon.
                    var ab = hcoKraftCocoon.Abilities.AddAbilityType(HcoAbilityName.Recycling) as HcoAbilityRecycling;
                    ab.InitTier(hcoDead.Tier);

                    var _config = GameConfig.Configuration.OfficerConfiguration;
                    // LifeMax must be set before Life so that the cocoon starts at full configured
                    // life.
                    hcoKraftCocoon.LifeMax = _config.RecyclingCocoonLife;
                    hcoKraftCocoon.Life = hcoKraftCocoon.LifeMax;
                    // Marks the cocoon as crafted by setting that attribute to 1, with this
                    // officer as the source of the modifier.
                    hcoKraftCocoon.AddModifier(HcoAttributeModifierName.Krafted.ToString(), officer, HcoAttribute.Krafted, Tools.AttributeModifierType.Set, 1f, -1f);
                    // The battlefield is told about the new object before it is positioned and
                    // added to the cell. This raises OnHcoCreated, which the mint killer listens
                    // to.
                    Battlefield.Instance.HcoCreated(hcoKraftCocoon);

                    hcoKraftCocoon.SetPosition(cell);
                    cell.AddOccupant(hcoKraftCocoon);
                    break;
            }
        }

        /// <summary>
        /// Adds squadron modifiers when the officer becomes ready. The IsBoostingSquadrons check
        /// stops a second ready call from adding a duplicate boost. Rate of fire multiplies both
        /// the melee and the ranged reload acceleration by the same configured factor.
        /// </summary>
        public override void OnOfficerReady()
        {
            if (Battlefield.HasInstance)
            {
                var config = GameConfig.Configuration.OfficerConfiguration;
                switch (officer.OfficerAbilityType)
                {
                    case OfficerAbilityType.boostSquadronFire:
                        if (!IsBoostingSquadrons())
                        {
                            officer.BattleshipStateForFight.AddSquadronsModifier(HcoAttributeModifierName.OfficerBoostRateOfFire, officer, HcoAttribute.MeleeFireReloadTimeAcceleration, Tools.AttributeModifierType.Multiply, config.SupportSquadronFiringSpeedFactor);
                            officer.BattleshipStateForFight.AddSquadronsModifier(HcoAttributeModifierName.OfficerBoostRateOfFire, officer, HcoAttribute.RangedFireReloadTimeAcceleration, Tools.AttributeModifierType.Multiply, config.SupportSquadronFiringSpeedFactor);
                        }
                        break;
                    case OfficerAbilityType.boostSquadronSpeed:
                        if (!IsBoostingSquadrons())
                            officer.BattleshipStateForFight.AddSquadronsModifier(HcoAttributeModifierName.OfficerBoostSpeed, officer, HcoAttribute.Speed, Tools.AttributeModifierType.Multiply, config.SupportSquadronSpeedFactor);
                        break;
                    case OfficerAbilityType.mintKiller:
                        // The mint killer is set up only when the inherited isInitialized flag is
                        // false.
                        if (!isInitialized)
                            InitMintKiller();
                        break;
                }
            }
        }

        /// <summary>
        /// Subscribes to future creations and then goes over the objects the team already has, so
        /// squadrons created both before and after activation are covered. TryAddMintKillerTo
        /// filters out non-squadrons, wrecked ones and other teams.
        /// </summary>
        public void InitMintKiller()
        {
            Battlefield.Instance.OnHcoCreated += MintKillerOnHcoCreated;
            foreach (HexCellObject hco in Battlefield.Instance.GetReadOnlyList<HexCellObject>(this.officer.Team))
                TryAddMintKillerTo(hco);
        }    
        
        /// <summary>
        /// Undoes InitMintKiller. It unsubscribes from creation and, for each current team object,
        /// removes both event handlers and the bonus.
        /// </summary>
        public void DeInitMintKiller()
        {
            Battlefield.Instance.OnHcoCreated -= MintKillerOnHcoCreated;
            foreach (HexCellObject hco in Battlefield.Instance.GetReadOnlyList<HexCellObject>(this.officer.Team))
                RemoveMintKillerTo(hco);
        }

        public void MintKillerOnTargetChangedCb(HexCellObject _hco, HexCellObject _target)
        {
            UpdateMintKillerBonusOf(_hco);
        }

        public void MintKillerOnRemoveCb(IRemovableUpdatable _hco)
        {
            RemoveMintKillerBonusTo(_hco as HexCellObject);
        }

        public void MintKillerOnHcoCreated(HexCellObject _hco)
        {
            TryAddMintKillerTo(_hco);
        }

        /// <summary>
        /// Adds the fire-rate modifier while the squadron's engaged target is an unwrecked
        /// squadron, and removes it for any other target, including none. The check runs again on
        /// every target change.
        /// </summary>
        private void UpdateMintKillerBonusOf(HexCellObject _hco)
        {
            if (_hco.EngagedTargetHco is HcoSquadron && (_hco.EngagedTargetHco as HcoSquadron).Wrecked == false)
                _hco.AddModifier(HcoAttributeModifierName.OfficerMintKiller.ToString(), officer, HcoAttribute.MeleeFireReloadTimeAcceleration, Tools.AttributeModifierType.Multiply, GameConfig.Configuration.OfficerConfiguration.MintKillerFirerateBonus);
            else
                RemoveMintKillerBonusTo(_hco);
        }    
        
        private void RemoveMintKillerBonusTo(HexCellObject _hco)
        {
            _hco.RemoveModifierFrom(HcoAttributeModifierName.OfficerMintKiller.ToString(), officer);
        }

        /// <summary>
        /// Hooks the target and remove events only for unwrecked squadrons on the officer's team.
        /// It then applies the bonus at once based on the current target.
        /// </summary>
        private void TryAddMintKillerTo(HexCellObject _hco)
        {
            if (_hco is HcoSquadron && (_hco as HcoSquadron).Wrecked == false && _hco.Team == officer.Team)
            {
                _hco.OnTargetChanged += MintKillerOnTargetChangedCb;
                _hco.OnRemove += MintKillerOnRemoveCb;
                UpdateMintKillerBonusOf(_hco);
            }
        }

        private void RemoveMintKillerTo(HexCellObject _hco)
        {
            _hco.OnTargetChanged -= MintKillerOnTargetChangedCb;
            _hco.OnRemove -= MintKillerOnRemoveCb;
            RemoveMintKillerBonusTo(_hco);
        }

        /// <summary>
        /// Removes what OnOfficerReady added. Each boost is removed only if it is present, and the
        /// mint killer is torn down only if the isInitialized flag is set.
        /// </summary>
        public override void OnOfficerNotReady()
        {
            if (Battlefield.HasInstance)
                switch (officer.OfficerAbilityType)
                {
                    case OfficerAbilityType.boostSquadronFire:
                        if(IsBoostingSquadrons())
                            officer.BattleshipStateForFight.RemoveSquadronsModifiersFrom(HcoAttributeModifierName.OfficerBoostRateOfFire, officer);
                        break;
                    case OfficerAbilityType.boostSquadronSpeed:
                        if (IsBoostingSquadrons())
                            officer.BattleshipStateForFight.RemoveSquadronsModifiersFrom(HcoAttributeModifierName.OfficerBoostSpeed, officer);
                        break;
                    case OfficerAbilityType.mintKiller:
                        if (isInitialized)
                            DeInitMintKiller();
                        break;
                }
        }

        /// <summary>
        /// Returns true when the battleship's squadrons carry this officer's modifier for the boost
        /// that matches its ability. It returns false for any other ability and when there is no
        /// battleship state for the fight.
        /// </summary>
        public bool IsBoostingSquadrons()
        {
            switch (officer.OfficerAbilityType)
            {
                case OfficerAbilityType.boostSquadronFire:
                    return officer.BattleshipStateForFight != null
                                    && officer.BattleshipStateForFight.HasSquadronsModifiersFrom(HcoAttributeModifierName.OfficerBoostRateOfFire, officer);
                case OfficerAbilityType.boostSquadronSpeed:
                    return officer.BattleshipStateForFight != null 
                                    && officer.BattleshipStateForFight.HasSquadronsModifiersFrom(HcoAttributeModifierName.OfficerBoostSpeed, officer);
            }

            return false;
        }
    }
}
