/*
 * Neutral asteroid field that shares its cell and slows whatever enters it. While registered on a
 * main cell, it gives entrants a speed factor of 0.5, removes it when they leave, and adds
 * DEFAULT_RISK to the cell. It has LIFE points and absorbs damage. CleanMainCell undoes the
 * listeners and risk, and CleanUponRemoval also lifts the slowdown from everything still on the
 * cell.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
    [System.Serializable]
    public class HcoAsteroidField : HexCellObject, IWithInfo
    {
        public const float DEFAULT_RISK = 0.15f;
        public const float LIFE = 30f;

        string IWithInfo.Name => i18n.t("cs.fight.hco.hover.asteroidField.name");
        /// <summary>
        /// The hover text shows the same 0.5 factor that OnHcoAddedCb applies.
        /// </summary>
        string IWithInfo.Info => i18n.t("cs.fight.hco.hover.asteroidField.info", "SPEEDPERCENT", (0.5f).EToAdditionalPercentStr());
        Sprite IWithInfo.Icon => GameConfig.ProdDefinitions.Prefabs.GetGameObject("Asteroid-field").GetComponent<Image>().sprite;
        


        public HcoAsteroidField() : base(PlayerStatus.Team.none, "asteroid-field")
        {
            canBeAttacked = false;
            isTakingSpace = false;
            isBlocking = false;
            LifeMax = LIFE;
            Life = LifeMax;
            absorbDamages = true;
        }

        protected override void RegisterOnMainCell()
        {
            base.RegisterOnMainCell();
            // Listeners and risk are attached only when a main cell exists.
            if(MainCell != null)
            {
                MainCell.OnHcoAdded += OnHcoAddedCb;
                MainCell.OnHcoRemoved += OnHcoRemovedCb;
                MainCell.AddRisk(this, CellRiskType.Other, DEFAULT_RISK);
            }
        }
        protected override void CleanMainCell()
        {
            // Cleanup runs in reverse order of registration: this object's listeners and risk
            // first, then the base.
            if (MainCell != null)
            {
                MainCell.OnHcoAdded -= OnHcoAddedCb;
                MainCell.OnHcoRemoved -= OnHcoRemovedCb;
                MainCell.RemoveRisksFrom(this);
            }
            base.CleanMainCell();
        }

        private void OnHcoAddedCb(HexCell _cell, HexCellObject _hco)
        {
            _hco.AddSpeedFactor(HcoAttributeModifierName.AsteroidField, this, 0.5f);
        }

        private void OnHcoRemovedCb(HexCell _cell, HexCellObject _hco)
        {
            _hco.RemoveSpeedFactor(HcoAttributeModifierName.AsteroidField, this);
        }

        public override void CleanUponRemoval()
        {
            if (MainCell != null)
            {
                // Objects still on the cell have not left it, so their slowdown is lifted here.
                foreach (var hco in MainCell)
                {
                    hco.RemoveSpeedFactor(HcoAttributeModifierName.AsteroidField, this);
                }
            }
            base.CleanUponRemoval();
        }
    }
}
