/*
 * Defines a boss super power as a Unity asset: a type, the main countdown length and the warn
 * length. The type picks both the localized description, whose placeholders are filled from the
 * difficulty and boss super power configurations, and the static apply function that
 * BossSuperPower invokes when its timer elapses. Each apply function reads its tuning from the
 * fight configuration and acts on the battlefield: scheduling missile or reinforcement dangers
 * through AddDanger, granting invincibility, freezing units, or firing projectiles that heat the
 * player battleship.
 */
using UnityEngine;
using UnityEngine.Events;
using CryingSuns.Tools.Internationalization;
using System;
using UnityEngine.Assertions;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using CryingSuns.Tools;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Fight
{
    [CreateAssetMenu(fileName = "BossSuperPowerDefinition", menuName = "Crying Suns/Definitions/BossSuperPower")]
    public class BossSuperPowerDefinition : GenericDefinitionWithIcon, IDefinitionI18n
    {
        /// <summary>
        /// Signature shared by all apply functions; they receive the power that triggered them.
        /// </summary>
        public delegate void ApplySuperPowerDelegate(BossSuperPower _bossSuperPower);

        [SerializeField]
        BossSuperPowerType bossSuperWeaponType;
        [SerializeField]
        float timerDuration;
        public float TimerDuration { get => timerDuration; }
        [SerializeField]
        float warnDuration = 5f;
        public float WarnDuration { get => warnDuration; }
        /// <summary>
        /// The DELAY shown in descriptions is the main countdown length.
        /// </summary>
        public float EffectTimeInterval { get => timerDuration; }


        /// <summary>
        /// Localization keys are built from the asset Id, one for the name and one for the
        /// description.
        /// </summary>
        public string I18nNameKey => "cs.fight.boss-super-power." + Id + ".name";
        public string I18nName => i18n.t(I18nNameKey);

        public string I18nDescriptionKey => "cs.fight.boss-super-power." + Id + ".description";
        /// <summary>
        /// Reads the current run's difficulty, so the text reflects the run in progress; types
        /// without a case fill only DELAY.
        /// </summary>
        public string I18nDescription
        {
            get
            {
                DifficultyConfiguration diffConf = GameState.CurrentRunState.CurrentDifficultyConfiguration;
                BossSuperPowerConfiguration superPowerConf = GameConfig.Configuration.FightConfiguration.BossSuperPowerConfiguration;
                switch (bossSuperWeaponType)
                {
                    case BossSuperPowerType.ScrapperReinforcement:
                        // Uses the same clamp as ApplyScrapperSuperPower, so the shown quantity
                        // matches what actually spawns.
                        int maxScrappersPopped = Mathf.Min(diffConf.ScrapperBossReinforcementMaxCount, superPowerConf.ScReinforcementsCoords.Length);
                        return i18n.t(I18nDescriptionKey, "DELAY", EffectTimeInterval.ToString(), "QTY", maxScrappersPopped.ToString());
                    case BossSuperPowerType.ChurchFreeze:
                        return i18n.t(I18nDescriptionKey, "DELAY", EffectTimeInterval.ToString(), "DURATION", superPowerConf.ChEffectDuration.ToString());
                    case BossSuperPowerType.AKCriticals:
                        return i18n.t(I18nDescriptionKey, "DELAY", EffectTimeInterval.ToString(), "QTY", superPowerConf.ASCriticalsProjectileCount.ToString());
                    case BossSuperPowerType.KBMissiles:
                        return i18n.t(I18nDescriptionKey, "DELAY", EffectTimeInterval.ToString(), "DAMAGES", superPowerConf.KBMissileData.damagesUponEntering.ToString());
                    case BossSuperPowerType.EmpireInvicibility:
                        return i18n.t(I18nDescriptionKey, "DELAY", EffectTimeInterval.ToString(), "DURATION", superPowerConf.EMInvincibilityDuration.ToString());
                    default:
                        return i18n.t(I18nDescriptionKey, "DELAY", EffectTimeInterval.ToString());
                }
            }
        }

        public ApplySuperPowerDelegate GetApplyFunction()
        {
            return GetApplyFunctionFor(bossSuperWeaponType);
        }

        /// <summary>
        /// An unhandled type asserts and falls back to a no-op function, so the power's timer cycle
        /// still runs.
        /// </summary>
        public static ApplySuperPowerDelegate GetApplyFunctionFor(BossSuperPowerType _type)
        {
            switch (_type)
            {
                case BossSuperPowerType.ScrapperReinforcement:
                    return ApplyScrapperSuperPower;
                case BossSuperPowerType.ChurchFreeze:
                    return ApplyChurchSuperPower;
                case BossSuperPowerType.AKCriticals:
                    return ApplyAKSuperPower;
                case BossSuperPowerType.EmpireInvicibility:
                    return ApplyEmpireSuperPower;
                case BossSuperPowerType.KBMissiles:
                    return ApplyHouseKBSuperPower;
                default:
                    Assert.IsTrue(false, "Unimplemented GetApplyFunctionFor for " + _type);
                    return ApplyDefaulSuperPower;
            }
        }

        public static void ApplyDefaulSuperPower(BossSuperPower _bossSuperPower)
        {

        }

        /// <summary>
        /// First targets every player squadron's cell, then KBAdditionalMissileCount extra random
        /// cells.
        /// </summary>
        public static void ApplyHouseKBSuperPower(BossSuperPower _bossSuperPower)
        {
            BossSuperPowerConfiguration superPowerConf = GameConfig.Configuration.FightConfiguration.BossSuperPowerConfiguration;
            // SetBombs on all player squadrons
            ReadOnlyCollection<IUpdatable> squadList = Battlefield.Instance.GetReadOnlyList<HcoSquadron>(Team.player);
            if (squadList != null)
            {
                foreach (HcoSquadron squad in squadList)
                {
                    HexCell squadCell = squad.MainCell;
                    // Cells that already carry a danger are skipped, so no cell gets two.
                    if (squadCell.IncomingDanger == null)
                    {
                        // Each missile lands after WarnDuration plus a random extra up to
                        // KBMissileDelayOffset, so impacts are spread rather than simultaneous.
                        float danderDuration = _bossSuperPower.Definition.WarnDuration + Battlefield.Instance.randomizer.Range(0f, superPowerConf.KBMissileDelayOffset);
                        _bossSuperPower.AddDanger(squadCell.Coords, danderDuration, superPowerConf.KBMissileData, superPowerConf.KBMissilePrefab);
                    }
                }
            }

            // SetBombs on some random cells
            List<HexCell> candidates = PoolList<HexCell>.Reserve();
            // Squadron cells marked in the loop above now carry a danger, so they fall out of the
            // candidate list; cells holding any enemy object are also left out so the boss side is
            // not targeted.
            foreach (HexCell cell in Battlefield.Instance.HexGrid.Cells)
            {
                if (cell == null)
                {
                    continue;
                }
                if (cell.IncomingDanger != null)
                {
                    continue;
                }
                bool hasEnemyOnCell = false;
                foreach (HexCellObject cellObj in cell)
                {
                    if (cellObj.Team == Team.enemy)
                    {
                        hasEnemyOnCell = true;
                        break;
                    }
                }
                if (hasEnemyOnCell)
                {
                    continue;
                }
                candidates.Add(cell);
            }
            for (int i = 0; i < superPowerConf.KBAdditionalMissileCount; i++)
            {
                HexCell cellTarget = candidates.EPickOne(Battlefield.Instance.randomizer);
                // Removing each pick keeps the extra targets distinct.
                candidates.Remove(cellTarget);
                float danderDuration = _bossSuperPower.Definition.WarnDuration + Battlefield.Instance.randomizer.Range(0f, superPowerConf.KBMissileDelayOffset);
                _bossSuperPower.AddDanger(cellTarget.Coords, danderDuration, superPowerConf.KBMissileData, superPowerConf.KBMissilePrefab);
            }
            // The list was reserved from a pool and goes back to it here.
            PoolList<HexCell>.Free(candidates);
        }

        /// <summary>
        /// Every enemy object gets the Invincibility attribute set to 1 for
        /// EMInvincibilityDuration, with the power recorded as the modifier's source.
        /// </summary>
        public static void ApplyEmpireSuperPower(BossSuperPower _bossSuperPower)
        {
            BossSuperPowerConfiguration superPowerConf = GameConfig.Configuration.FightConfiguration.BossSuperPowerConfiguration;
            ReadOnlyCollection<IUpdatable> empireList = Battlefield.Instance.GetReadOnlyList<HexCellObject>(Team.enemy);
            if (empireList != null)
            {
                foreach (HexCellObject hco in empireList)
                {
                    hco.AddModifier(HcoAttributeModifierName.Invincible.ToString(),
                        _bossSuperPower,
                        HcoAttribute.Invincibility,
                        AttributeModifierType.Set,
                        1,
                        superPowerConf.EMInvincibilityDuration);
                }
            }
        }

        public static void ApplyScrapperSuperPower(BossSuperPower _bossSuperPower)
        {
            BossSuperPowerConfiguration superPowerConf = GameConfig.Configuration.FightConfiguration.BossSuperPowerConfiguration;
            DifficultyConfiguration diffConf = GameState.CurrentRunState.CurrentDifficultyConfiguration;
            // Clamped to the number of configured coordinates so the loop never indexes past the
            // array: a difficulty maximum of 5 with 3 coordinates spawns 3.
            int maxScrappersPopped = Mathf.Min(diffConf.ScrapperBossReinforcementMaxCount, superPowerConf.ScReinforcementsCoords.Length);
            for (int i = 0; i < maxScrappersPopped; i++)
            {
                Coords cellCoord = superPowerConf.ScReinforcementsCoords[i];

                // Indexes up to ScrapperBossReinforcementFullLifeCount spawn at full life: with a
                // count of 2, spawns 0, 1 and 2 are intact and 3 onward are wrecked.
                bool isWrecked = i > diffConf.ScrapperBossReinforcementFullLifeCount;

                // Spawns are staggered: spawn i appears WarnDuration + i ×
                // ScReinforcementsTimeOffset after the power fires.
                _bossSuperPower.AddDanger(cellCoord, _bossSuperPower.Definition.WarnDuration + i * superPowerConf.ScReinforcementsTimeOffset, PopDroneFactory(isWrecked));
            }
        }

        public static void ApplyChurchSuperPower(BossSuperPower _bossSuperPower)
        {
            BossSuperPowerConfiguration superPowerConf = GameConfig.Configuration.FightConfiguration.BossSuperPowerConfiguration;
            // Team.all returns every object; the check below keeps all non-enemy ones, which are
            // stunned with a freeze and shown a freeze effect.
            ReadOnlyCollection<IUpdatable> cellList = Battlefield.Instance.GetReadOnlyList<HexCellObject>(Team.all);
            if (cellList != null)
            {
                foreach (HexCellObject cell in cellList)
                {
                    if (cell.Team != Team.enemy)
                    {
                        cell.Stun(_bossSuperPower, superPowerConf.ChEffectDuration, HcoAttributeModifierSubName.Freeze);
                        Battlefield.Instance.RequireEffect("effect-freeze", cell.Position);
                    }
                }
            }
        }
        /// <summary>
        /// Fires ASCriticalsProjectileCount projectiles from the origin, at the configured Z, to
        /// random points in the target rectangle.
        /// </summary>
        public static void ApplyAKSuperPower(BossSuperPower _bossSuperPower)
        {
            BossSuperPowerConfiguration superPowerConf = GameConfig.Configuration.FightConfiguration.BossSuperPowerConfiguration;
            for (int i = 0; i < superPowerConf.ASCriticalsProjectileCount; i++)
            {
                Vector3 endPos = superPowerConf.ASCriticalsTargetRect.ERandomPosition();
                Projectile shot = new Projectile(new PositionVector(Vector3.zero.EWithZ(superPowerConf.ASCriticalsStartingPositionZ.GetValue())),
                    new PositionVector(endPos),
                    superPowerConf.ASCriticalsProjectileData, 1f);
                Battlefield.Instance.ProjectileCreated(null, shot);
                // The handler is static and shared by every projectile, so each projectile
                // unsubscribes itself on impact.
                shot.OnImpact += OnCriticalProjectileImpactCb;
            }
        }

        static void OnCriticalProjectileImpactCb(Projectile _proj, Vector3 _position)
        {
            BossSuperPowerConfiguration superPowerConf = GameConfig.Configuration.FightConfiguration.BossSuperPowerConfiguration;
            _proj.OnImpact -= OnCriticalProjectileImpactCb;
            // Each impact adds ASCriticalsHeat to one battleship room picked at random from an
            // integer range and cast to BattleshipRoom.
            Battlefield.Instance.PlayerBattleship.TryAddHeat((BattleshipRoom)Battlefield.Instance.randomizer.Range(0, 3), superPowerConf.ASCriticalsHeat);
        }
        /// <summary>
        /// Returns a closure that keeps the wrecked flag; the squadron key is read from the
        /// difficulty when the action runs, and the squadron is created as an enemy on the cell
        /// passed in.
        /// </summary>
        public static UnityAction<HexCell> PopDroneFactory(bool _isWrecked)
        {
            return new UnityAction<HexCell>((HexCell _cell) =>
            {
                Battlefield.Instance.CreateSquadron(new SquadronConfiguration(_cell.Coords, GameState.CurrentRunState.CurrentDifficultyConfiguration.ScrapperBossSquadronKey, _isWrecked), Team.enemy);
            });
        }
    }
}
