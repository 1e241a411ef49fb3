/*
 * The sun-POI refuelling panel. Init binds it to a POI and to the battleship's upgrade model,
 * sizes a base gauge and an upgrade gauge from the Refuel upgrade level, and redraws the result
 * instantly if fuel was already generated. Clicking generates fuel on the POI and splits the
 * amount into base and upgrade portions. It then animates the base gauge, followed by the upgrade
 * gauge, and finally plays audio, flushes the cube, applies the fuel outcome and refreshes the UI.
 * RefreshState derives button, text and overlay visibility from the POI's fuel flags.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using CryingSuns.PlayerStatus;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.Space;
using CryingSuns.UITools;
using CryingSuns.UI;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tools.Audio;
using UnityEngine.Assertions;
using CryingSuns.Serialization;


namespace CryingSuns.Exploration {
    public class RefuellingPanel : MonoBehaviour
    {
        [SerializeField]
        private UIGroupManager uIGroupManager;
        [SerializeField]
        private TMP_Text rechargeFuelInfo;
        
        [SerializeField]
        private GenericButton rechargeFuelButton;

        [SerializeField]
        private NeonUnit normalScavengeGauge;
        [SerializeField]
        private NeonUnit upgradeScavengeGauge;
        [SerializeField]
        private Image alreadyDepletedOverlay;

        //===PRIVATES ===========//

        // Animations definition
        private DG.Tweening.Sequence computingSequence;
        //=== SHARED VARIABLES == //
        private UpgradeModel upgradeModel;
        /// <summary>
        /// Set by a click, and from then on it keeps the already-depleted overlay hidden until the
        /// next Init.
        /// </summary>
        private bool wasClicked;
        /// <summary>
        /// Captured at Init: true when the POI had already generated fuel before the panel was
        /// bound. RefreshState then shows the depleted label instead of the amount.
        /// </summary>
        private bool canDisplayAlreadyDepletedPanel;
        // ===REFERENCES==============//

        private POI linkedPoi;

        //=============ALL CORE BEHAVIORS================//

        public void Init(POI _poi)
        {
            this.wasClicked = false;
            this.alreadyDepletedOverlay.gameObject.SetActive(false);

            this.linkedPoi = _poi;
            this.canDisplayAlreadyDepletedPanel = this.linkedPoi.HasGeneratedFuel;

            this.upgradeModel = GameState.PlayerState.Battleship.UpgradeModel;

            this.RefreshGauges();

            // Removing before adding stops repeated Init calls from registering the callback more
            // than once.
            upgradeModel.OnLevelUpgraded -= OnLevelUpgradedCb;
            upgradeModel.OnLevelUpgraded += OnLevelUpgradedCb;

            this.ResetToGeneratedFuel();
        }

        private void OnLevelUpgradedCb(UpgradeItem _upgradeItem)
        {
            // Only Refuel upgrades affect these gauges, so other upgrade types are ignored.
            if (_upgradeItem.Type == UpgradeType.Refuel)
            {
                this.RefreshGauges();
                this.ResetToGeneratedFuel();
            }
        }
        private void ResetToGeneratedFuel()
        {
            // Already-generated fuel is redrawn without animation and without a callback.
            if (this.linkedPoi.HasGeneratedFuel)
            {
                int[] _vfuels = ComputeVisualFuel();
                FillGauge(_vfuels[0], _vfuels[1], null, true);
            }
        }

        public void RefreshGauges()
        {
            var upgradeConfig = GameConfig.Configuration.UpgradeConfiguration;
            var fuelLevel = upgradeModel.GetUpgradeCurrentLevel(UpgradeType.Refuel);

            this.upgradeScavengeGauge.gameObject.SetActive(true);

            // Levels 0 and 1 show only the base gauge, while levels 2 and 3 also enable the
            // upgrade gauge with different Init arguments. Any other level leaves the gauges as
            // they were, apart from the activation above.
            switch (fuelLevel)
            {
                case 0:
                    this.normalScavengeGauge.Init(0, 3, false);
                    this.upgradeScavengeGauge.Deactivated = true;
                    this.upgradeScavengeGauge.gameObject.SetActive(false);
                    break;
                case 1:
                    this.normalScavengeGauge.Init(1, 3, false);
                    this.upgradeScavengeGauge.Deactivated = true;
                    this.upgradeScavengeGauge.gameObject.SetActive(false);
                    break;
                case 2:
                    this.normalScavengeGauge.Init(1, 3, false);
                    this.upgradeScavengeGauge.Deactivated = false;
                    this.upgradeScavengeGauge.Init(0, 1, true);
                    break;
                case 3:
                    this.normalScavengeGauge.Init(1, 3, false);
                    this.upgradeScavengeGauge.Deactivated = false;
                    this.upgradeScavengeGauge.Init(0, 3, true);
                    break;
                default:
                    break;
            }

            this.normalScavengeGauge.SetSizeFromPercent(upgradeConfig.baseRefuelPercents);
            if (fuelLevel > 0)
            {
                // The index is level minus one, so level 1 reads entry 0, and it resizes the
                // upgrade gauge even though that gauge is hidden at that level. The array needs at
                // least fuelLevel entries.
                this.upgradeScavengeGauge.SetSizeFromPercent(upgradeConfig.additionalRefuelPercentsByLevel[fuelLevel - 1]);
            }
        }

        public void Show()
        {
            this.uIGroupManager.Show();
        }

        public void Hide()
        {
            this.uIGroupManager.InstantHide(false);
        }
       
        public void RefreshState(bool _forceLock = false)
        {
            // Clickable only when not force-locked, the POI can generate fuel and it has not yet
            // done so.
            this.rechargeFuelButton.interactable = !_forceLock && this.linkedPoi.CanGenerateFuel && !this.linkedPoi.HasGeneratedFuel;

            if (this.linkedPoi.HasGeneratedFuel)
            {
                var colorsConfig = GameConfig.Configuration.ColorsConfiguration;
                var rechargedFuel = this.linkedPoi.GeneratedFuel;
                // Label priority: the depleted-on-arrival text first, then the recharged amount,
                // then the negative-coloured text when the recharge yielded zero.
                if (this.canDisplayAlreadyDepletedPanel)
                {
                    this.rechargeFuelInfo.text = i18n.t("cs.exploration.navigationPanel.fuelDepleted.label");
                }
                else if (rechargedFuel > 0)
                {
                    this.rechargeFuelInfo.text = i18n.t("cs.ui.miniSystem.rechargeFuelButton.labelAfterRecharge", "rechargedFuel", rechargedFuel.ToString()); 
                }
                else
                {
                    string neonDepletedText = i18n.t("cs.ui.miniSystem.rechargeFuelButton.labelDepletedNeoN");
                    // Wraps the text in a TextMesh Pro colour tag built from the configured
                    // negative colour, as an RGB hex value without alpha.
                    this.rechargeFuelInfo.text = $"<color=#{ColorUtility.ToHtmlStringRGB(colorsConfig.DefaultNegative)}>{neonDepletedText}</color>";
                }
            }

            this.rechargeFuelButton.gameObject.SetActive(!this.linkedPoi.HasGeneratedFuel);
            // When the button is hidden, the shared MouseFeedback is reset, if one exists.
            if (this.rechargeFuelButton.gameObject.activeSelf == false && MouseFeedback.Instance != null)
            {
                MouseFeedback.Instance.ResetAll();
            }
            this.rechargeFuelInfo.gameObject.SetActive(this.linkedPoi.HasGeneratedFuel);

            // The overlay shows only for a POI depleted before Init and only until a click.
            this.alreadyDepletedOverlay.gameObject.SetActive(this.canDisplayAlreadyDepletedPanel && !this.wasClicked);
        }

        public void RechargeFuelButtonClick()
        {
            // Unity assertions are compiled out of builds without UNITY_ASSERTIONS, so this check
            // does not guard release builds.
            UnityEngine.Assertions.Assert.IsTrue(
                this.linkedPoi.Category == POICategory.Sun,
                "the Recharge fuel button should only be available on the sun");
            this.linkedPoi.GenerateFuel();

            GameState.PlayerState.Battleship.hasUpgradedFuel = false;

            int[] visuFuels = ComputeVisualFuel();

            // AnimateNeoNCube runs only after both gauge animations have finished, or right after
            // the base gauge when the upgrade gauge is deactivated.
            FillGauge(visuFuels[0], visuFuels[1], new UnityAction(this.AnimateNeoNCube), false);

            this.rechargeFuelButton.interactable = false;
            this.wasClicked = true;
        }

        /// <summary>
        /// Splits the generated fuel into base and upgrade parts for display. For example, 5
        /// generated with 0 from upgrades gives base 5, which is capped to 3 with 2 shown as
        /// upgrade, so the result is [3,2]. With 2 generated, all from upgrades, base is 0 and
        /// becomes 1 with upgrade reduced to 1, so the result is [1,1]. With 2 generated and none
        /// from upgrades, the result is [2,0].
        /// </summary>
        private int[] ComputeVisualFuel()
        {
			var gen = this.linkedPoi.GeneratedFuel; 
			var upg = this.linkedPoi.FuelGeneratedByUpgrade;
			var bas = gen - upg;

			if (bas > 3 && this.linkedPoi.FuelGeneratedByUpgrade == 0)	
			{
				upg = bas - 3;
				bas = 3;
			}

			if (bas == 0 && this.linkedPoi.FuelGeneratedByUpgrade >= 1)
			{
				bas = 1;
				upg--;
			}
            return new int[] { bas, upg };
        }

        private void AnimateNeoNCube()
        {
            // The success or no-refuel sound is picked from the generated amount, and the shutdown
            // sound plays either way.
            if (this.linkedPoi.GeneratedFuel > 0)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.RefuelSuccess);
            }
            else
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NeoNNoRefuel);
            }

            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.NeoNCubeShutdown);

            Assert.IsNotNull(
                StellarSystemController.Instance.MiddleObject,
                $"When clicked on Recharge fuel, the system controller should have a poiMiddleObject set");

            var neonCube = StellarSystemController.Instance.MiddleObject.GetComponent<NeonCube>();

            Assert.IsNotNull(
                neonCube,
                $"When clicked on Recharge fuel, the system controller should have a Neo N cube for poiMiddleObject");
            
            // This null guard still protects release builds, where the assertion above is
            // stripped.
            if (neonCube != null)
            {
                neonCube.FlushNeoNCube();
            }

            // Records the roll and applies the fuel outcome before RefreshState, so the refreshed
            // label reads the final state.
            GameState.CurrentRunState.PlayerState.UpdateFromSunRefuelRolls(this.linkedPoi.GeneratedFuel);

            GameState.CurrentRunState.CreateSimpleOutcomeAndApply(
                _outcomeContext: OutcomeContext.SunRefuel,
                _outcomeItemType: OutcomeItemType.Fuel,
                amount: this.linkedPoi.GeneratedFuel);
            this.RefreshState();
        }

        public void FillGauge(int baseFuelGenerated, int upgradeFuelGenerated, UnityAction _callback = null, bool _instant = false) {
            // The base gauge animates first, and its completion callback starts the upgrade gauge,
            // which receives the caller's callback. When the upgrade gauge is deactivated, the
            // callback runs directly, and a null callback is skipped.
            this.normalScavengeGauge.AnimateFuelGeneration(baseFuelGenerated, _instant, () => {
                if (this.upgradeScavengeGauge.Deactivated == false)
                {
                    this.upgradeScavengeGauge.AnimateFuelGeneration(upgradeFuelGenerated, _instant, _callback);
                }
                else if (_callback != null)
                {
                    _callback();
                }
           } );
        }

        private void CleanComputingSequence() {
            if (this.computingSequence != null && this.computingSequence.IsActive()) {
                // Kill(false) stops the tween without jumping to its end state, and the reference
                // is cleared in either case.
                this.computingSequence.Kill(false);
            }
            this.computingSequence = null;
        }

        private void OnDestroy() {
            this.CleanComputingSequence();

            if (this.upgradeModel != null) {
                // Removes the upgrade listener added by Init.
                upgradeModel.OnLevelUpgraded -= OnLevelUpgradedCb;
            }
        }
    }
}
