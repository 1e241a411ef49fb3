/*
 * Shows one squadron's stats in a panel. AttachTo binds an ISquadron, subscribes to its life and
 * shield events, and fills in name, type, speed, hull, damage, range, abilities, tier icon and
 * status effects. After that, hull text and bar follow the squadron through OnLifeChangedCb, while
 * Update polls the out-of-combat state, the timed ability countdown and the status bar every
 * frame. Subscriptions are held until RemoveListeners runs on the next AttachTo, on
 * UnregisterSquadron or on OnDestroy, so calling AttachTo again rebinds the same panel to another
 * squadron.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
	public class SquadronInfoUI : MonoBehaviour
	{
		/// <summary>
		/// Hull bar thresholds on Life/LifeMax: above SECOND_TIER uses the positive colour, below
		/// FIRST_TIER the danger colour, and .33 through .66 inclusive the broken colour.
		/// </summary>
		private const float FIRST_TIER = .33f;
		private const float SECOND_TIER = .66f;

		[SerializeField]
		private Image squadronIcon;
		[SerializeField]
		private Transform tierIconHolder;
		[SerializeField]
		private TMP_Text squadronNameTMP;
		[SerializeField]
		private TMP_Text squadronTypeTMP;
		[SerializeField]
		private Image squadronTypeIcon;
		[SerializeField]
		private TMP_Text squadronHintTMP;
		[SerializeField]
		private TMP_Text squadronSpeedTMP;
		[SerializeField]
		private TMP_Text squadronHullTMP;
		[SerializeField]
		private TMP_Text squadronHullMaxTMP;
		[SerializeField]
		private Image squadronHullBarImage;
		/// <summary>
		/// Every entry is shown when the squadron is wrecked; AttachTo asserts there is at least
		/// one, and RefreshLife moves the second entry's left anchor to the wrecked life ratio.
		/// </summary>
		[SerializeField]
		private GameObject[] patchedIndicators;
		[SerializeField]
		private GameObject wreckedIndicator;
		[SerializeField]
		private GameObject outOfCombatIcon;
		[SerializeField]
		private TMP_Text squadronDamagesTMP;
		[SerializeField]
		private GameObject squadronRangeHolder;
		[SerializeField]
		private TMP_Text squadronRangeTMP;
		[SerializeField]
		private GameObject squadronRangedDamageHolder;
		[SerializeField]
		private TMP_Text squadronRangedDamageTMP;
		[SerializeField]
		private AbilitiesViz abilitiesViz;
		[SerializeField]
		private ShieldUI shieldUI;
		[SerializeField]
		private GameObject shieldAbsorbUIContainer;
		[SerializeField]
		private UnitInfoStatusBar statusBar;
		/// <summary>
		/// When true, AttachTo calls RefreshTeamSpecifics, which needs abilitiesViz to be assigned.
		/// </summary>
		[SerializeField]
		private bool refreshAbilityViz = true;
		[SerializeField]
		private bool refreshTypeColor = true;

		/// <summary>
		/// Only read by AttachTo, so SetAbilitiesVisibility must run before AttachTo to affect the
		/// abilities panel.
		/// </summary>
		private bool showAbilitiesPanel = true;
		/// <summary>
		/// Cached in AttachTo so Update can refresh the countdown; stays null when abilitiesViz is
		/// not assigned.
		/// </summary>
		private AbilityViz timedAbilityViz;
		/// <summary>
		/// Null until the first AttachTo and cleared in OnDestroy; RemoveListeners uses it to know
		/// which events to detach from.
		/// </summary>
		private ISquadron attachedSquadron;

		public void AttachTo(ISquadron _unit)
		{
			// Must run before attachedSquadron is replaced, because it detaches from the squadron
			// still stored there; otherwise the previous squadron would keep driving this panel.
			RemoveListeners();
			SquadronDefinition squadDif = _unit.GetDefinition();
			attachedSquadron = _unit;
			attachedSquadron.OnLifeChanged += OnLifeChangedCb;

			UnityEngine.Assertions.Assert.IsTrue(patchedIndicators.Length > 0, "SquadronInfoUI should always have at least one patched indicator " + this);
			// Patched indicators show for any wrecked squadron; the wrecked indicator only when it
			// is also at zero life.
			foreach (GameObject go in patchedIndicators)
			{
				go.SetActive(attachedSquadron.Wrecked);
			}

			wreckedIndicator.SetActive(attachedSquadron.Wrecked && attachedSquadron.Life == 0);

			squadronIcon.sprite = squadDif.Icon;
			squadronNameTMP.text = squadDif.I18nName;

			// Unknown and turret squadrons hide the type label, type icon and the hint's parent
			// panel; other types fetch name and hint strings keyed by the sanitized type name.
			if (squadDif.Type == SquadronType.unknown || squadDif.Type == SquadronType.turret)
			{
				squadronTypeTMP.gameObject.SetActive(false);
				if (squadronTypeIcon != null)
				{
					squadronTypeIcon.gameObject.SetActive(false);
				}
				squadronHintTMP.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				squadronTypeTMP.gameObject.SetActive(true);
				squadronHintTMP.transform.parent.gameObject.SetActive(true);

				squadronTypeTMP.text = i18n.t("cs.squadron.type." + i18n.SanitizeKeyPart(squadDif.Type.ToString()) + ".name");
				squadronHintTMP.text = i18n.t("cs.squadron.type." + i18n.SanitizeKeyPart(squadDif.Type.ToString()) + ".hint");

				// The hint panel takes the team colour and its text the team background colour at
				// full alpha; the type icon is only re-enabled inside this branch, so with
				// refreshTypeColor off it keeps its previous active state.
				if (refreshTypeColor)
				{
					squadronTypeTMP.color = attachedSquadron.Team.GetTeamColor();
					squadronHintTMP.color = attachedSquadron.Team.GetTeamBgColor().EWithAlpha(1);
					squadronHintTMP.transform.parent.GetComponent<Image>().color = attachedSquadron.Team.GetTeamColor();

					if (squadronTypeIcon != null)
					{
						squadronTypeIcon.gameObject.SetActive(true);
						squadronTypeIcon.GetComponent<Colorifier>().Color = attachedSquadron.Team.GetTeamColor();
					}
				}
			}

			if (squadronTypeIcon != null)
			{
				squadronTypeIcon.sprite = squadDif.Type.IconSprite();
			}

			ColorsConfiguration colors = GameConfig.Configuration.ColorsConfiguration;
			
			// calculating and displaying speed
			bool isBurningGuerillaEngaged = attachedSquadron.GetHcoSquadron() != null && attachedSquadron.GetHcoSquadron().HasGuerillaEngaged();
			// Negative colour when speed is below base or guerilla is engaged, positive when above
			// base, neutral otherwise; zero or negative speed, or an engaged guerilla, shows the
			// cannot-move label instead of a km/s value.
			Color speedTxtCol = colors.DefaultNeutral;
			if (attachedSquadron.BaseSpeed > attachedSquadron.Speed || isBurningGuerillaEngaged)
			{
				speedTxtCol = colors.DefaultNegative;
			}
			else if (attachedSquadron.BaseSpeed < attachedSquadron.Speed)
			{
				speedTxtCol = colors.DefaultPositive;
			}
			if (attachedSquadron.Speed > 0 && !isBurningGuerillaEngaged)
			{
				float speedPerSec = Battlefield.GetGridSpeedPerSec(attachedSquadron.Speed);
				squadronSpeedTMP.text = speedPerSec.ERoundStr() + " " + i18n.t("global.units.speed.kmPerSec.short");
			}
			else
			{
				squadronSpeedTMP.text = i18n.t("global.units.speed.cannotMove");
			}
			squadronSpeedTMP.text = squadronSpeedTMP.text.EColorize(speedTxtCol);
			// Mago squadrons replace the whole speed text after it was colorized, so the teleport
			// label carries no colour tag.
			if (squadDif.Abilities.Contains(HcoAbilityName.Mago))
			{
				squadronSpeedTMP.text = i18n.t("global.units.speed.teleport");
			}


			RefreshLife(_unit);

			// DPS above its base value is tinted with the positive colour, below it with the
			// negative one, both at 75% alpha; ToHtmlStringRGBA gives the RRGGBBAA hex that
			// TextMeshPro's color tag accepts.
			Color upCol = colors.DefaultNegative.EWithAlpha(.75f);
			Color downCol = colors.DefaultPositive.EWithAlpha(.75f);

			string dpsVal = attachedSquadron.SkirmishDps.ERoundStr();
			// A base skirmish DPS of zero shows the no-weapon label, even if modifiers raise the
			// current DPS.
			if (attachedSquadron.BaseSkirmishDps == 0)
			{
				squadronDamagesTMP.text = i18n.t("cs.squadrons.no.skirmish.weapon.damage.value");
			}
			else
			{
				if (attachedSquadron.SkirmishDps > attachedSquadron.BaseSkirmishDps)
				{
					dpsVal = "<color=#" + ColorUtility.ToHtmlStringRGBA(downCol) + ">" + dpsVal + "</color>";
				}
				else if (attachedSquadron.SkirmishDps < attachedSquadron.BaseSkirmishDps)
				{
					dpsVal = "<color=#" + ColorUtility.ToHtmlStringRGBA(upCol) + ">" + dpsVal + "</color>";
				}

				squadronDamagesTMP.text = i18n.t("cs.squadrons.weapon.damage.value",
				  "DAMAGEPERATTACK", attachedSquadron.SkirmishDamage.ERoundStr(),
				  "DPSVALUE", dpsVal);
			}

			if (abilitiesViz != null)
			{
				abilitiesViz.Init(squadDif.Abilities, showAbilitiesPanel, attachedSquadron.Team, attachedSquadron.GetDefinition());
				timedAbilityViz = abilitiesViz.TimedAbilityViz;
				// Runs once here so the countdown is right before the first Update.
				RefreshTimedAbility();
			}

			// Ranged rows reuse the skirmish colouring rule and localized template; without a
			// ranged weapon both holders are hidden.
			if (squadDif.HasRangedWeapon())
			{
				squadronRangedDamageHolder.SetActive(true);
				squadronRangeHolder.SetActive(true);

				string rdpsVal = attachedSquadron.RangedDps.ERoundStr();
				if (attachedSquadron.RangedDps > attachedSquadron.BaseRangedDps)
				{
					rdpsVal = "<color=#" + ColorUtility.ToHtmlStringRGBA(downCol) + ">" + rdpsVal + "</color>";
				}
				else if (attachedSquadron.RangedDps < attachedSquadron.BaseRangedDps)
				{
					rdpsVal = "<color=#" + ColorUtility.ToHtmlStringRGBA(upCol) + ">" + rdpsVal + "</color>";
				}
				squadronRangedDamageTMP.text = i18n.t("cs.squadrons.weapon.damage.value",
				  "DAMAGEPERATTACK", attachedSquadron.RangedDamage.ERoundStr(),
				  "DPSVALUE", rdpsVal);

				squadronRangeTMP.text = squadDif.RangedWeapon.Range.ToString();
			}
			else
			{
				squadronRangedDamageHolder.SetActive(false);
				squadronRangeHolder.SetActive(false);
			}

			RefreshState();
			if (refreshAbilityViz)
			{
				RefreshTeamSpecifics();
			}

			PrefabDefinition icon = squadDif.GetTierIconPrefab();
			if (tierIconHolder != null)
			{
				// Clears icons from a previous attach so the new tier icon is not placed beside an
				// old one.
				tierIconHolder.DestroyChildren(0);
			}
			if (icon != null && tierIconHolder != null)
			{
				icon.InstantiateIn<IconPrefab>(tierIconHolder);
			}

			if (shieldUI != null)
			{
				shieldUI.gameObject.SetActive(false);
			}
			// Only HexCellObject squadrons raise shield events; calling the handler right after
			// subscribing shows the current shield without waiting for a change.
			if (attachedSquadron is HexCellObject)
			{
				(attachedSquadron as HexCellObject).OnShieldChanged += OnShieldChangeCb;
				OnShieldChangeCb(attachedSquadron as HexCellObject);
			}

			RefreshStatusBar();
		}

		/// <summary>
		/// Remaining seconds are Duration × (1 − TimerPercent): a 10 s ability at TimerPercent 0.25
		/// shows 7.5. Nothing is refreshed unless the squadron, its abilities, a timed ability and
		/// the cached viz all exist.
		/// </summary>
		private void RefreshTimedAbility()
		{
			HcoSquadron hcoSq = attachedSquadron.GetHcoSquadron();
			if (hcoSq != null && timedAbilityViz != null && hcoSq.Abilities != null && hcoSq.Abilities.TimedAbility != null)
			{
				float value = hcoSq.Abilities.TimedAbility.TimerDuration - (hcoSq.Abilities.TimedAbility.TimerPercent * hcoSq.Abilities.TimedAbility.TimerDuration);
				timedAbilityViz.RefreshTimer(hcoSq.Abilities.TimedAbility.TimerPercent, value);
			}
		}

		/// <summary>
		/// The absorb container is shown only while CurrentShield is above zero; shieldUI itself is
		/// hidden on every call.
		/// </summary>
		private void OnShieldChangeCb(HexCellObject _hco)
		{
			if (shieldUI != null)
			{
				shieldUI.gameObject.SetActive(false);
			}

			if (shieldAbsorbUIContainer != null)
			{
				if (_hco.CurrentShield > 0)
				{
					shieldAbsorbUIContainer.SetActive(true);
				}
				else
				{
					shieldAbsorbUIContainer.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Called every frame from Update: each entry is posted under a string key, and
		/// DeleteNotUpdatedSincePreviousDelete runs last, after every UpdateItem call of the pass.
		/// </summary>
		public void RefreshStatusBar()
		{
			if (statusBar == null)
			{
				return;
			}
			if (attachedSquadron.GetHcoSquadron() != null)
			{
				HcoSquadron hcosq = attachedSquadron.GetHcoSquadron();
				if (attachedSquadron.IsBoosted)
				{
					statusBar.UpdateItem(
					  HcoAttributeModifierSubName.DefaultBuff.ToString(), 
					  GameConfig.Configuration.IconsConfiguration.BuffIcon, 
					  null, 
					  GameConfig.Configuration.ColorsConfiguration.DefaultPositive, 
					  false);
				}
				if (attachedSquadron.IsDown)
				{
					statusBar.UpdateItem(
					  HcoAttributeModifierSubName.DefaultDebuff.ToString(),
					  GameConfig.Configuration.IconsConfiguration.DebuffIcon,
					  null,
					  GameConfig.Configuration.ColorsConfiguration.DefaultNegative,
					  false);
				}

				// Each modifier whose attribute has an icon gets an entry keyed by that attribute;
				// one with an initialized timer also shows its remaining time as short seconds
				// text.
				hcosq.attributes.ForEachModifier(delegate (AttributeModifier<HcoAttribute> _modifier)
				{
					string timerTxt = null;
					bool has_timer = false;
					if (_modifier.modifierTimer.IsInitialized)
					{
						has_timer = true;
						timerTxt = i18n.t("cs.global.units.seconds.short",
							"DURATION", _modifier.modifierTimer.TimeLeft.ERoundStr());
					}

					Sprite icon = _modifier.Key.GetIcon(_modifier.SubKey);
					if (icon != null)
					{
						Color? col = _modifier.Key.GetIconColor(_modifier.SubKey);
						statusBar.UpdateItem(_modifier.Key, icon, timerTxt, col, has_timer);
					}
					return true;
				});

				// The quick undeployer entry needs a battlefield, that auxiliary system on the
				// team's battleship and a passing IsLifeConstraintOk.
				bool hasAux = false;
				if (Battlefield.HasInstance && Battlefield.Instance.GetBattleship(hcosq.Team).BattleshipState.HasAuxiliarySystemType(AuxiliarySystemType.QuickUndeployer))
				{
					hasAux = AuxSysQuickUndeployer.IsLifeConstraintOk(hcosq);
				}

				if (hasAux)
				{
					Sprite icon = GameConfig.GetDefinition<AuxiliarySystemDefinition>(DatabaseType.AuxiliarySystems, AuxiliarySystemType.QuickUndeployer.ToString()).Icon;
					string additionalText = null;
					statusBar.UpdateItem(AuxiliarySystemType.QuickUndeployer.ToString(), icon, additionalText, GameConfig.Configuration.ColorsConfiguration.DefaultPositive, false);
				}
			}

			// The dock-healing countdown needs a battlefield and a squadron that is not a
			// HexCellObject; it measures against WreckedLife when wrecked, LifeMax otherwise, and
			// accounts for repair drones.
			if (attachedSquadron != null && attachedSquadron.Healing)
			{
				bool isInBattle = !(attachedSquadron is HexCellObject);
				if (Battlefield.HasInstance && isInBattle)
				{
					float maxLife = attachedSquadron.Wrecked ? attachedSquadron.WreckedLife : attachedSquadron.LifeMax;
					bool hasAux = Battlefield.Instance.GetBattleship(attachedSquadron.Team).BattleshipState.HasAuxiliarySystemType(AuxiliarySystemType.RepairDrones);
					string timeTxt = GameConfig.Configuration.FightConfiguration.GetTimeBeforeHealed(maxLife, attachedSquadron.Life, hasAux).ERoundStr(0);
					timeTxt = i18n.t("cs.global.units.seconds.short", "DURATION", timeTxt);
					statusBar.UpdateItem("DockHealing", GameConfig.Configuration.IconsConfiguration.DockHealIcon, timeTxt, GameConfig.Configuration.ColorsConfiguration.DefaultPositive, false);
				}
			}

			statusBar.DeleteNotUpdatedSincePreviousDelete();
		}

		public void RefreshState()
		{
			// Only SquadronState instances report being out of combat; any other squadron hides
			// the icon.
			SquadronState sqs = attachedSquadron as SquadronState;
			if (sqs != null)
			{
				outOfCombatIcon.SetActive(sqs.IsOutOfCombat);
			}
			else
			{
				outOfCombatIcon.SetActive(false);
			}
		}

		/// <summary>
		/// Puts the abilities panel's left edge on its parent's right edge: anchors at x = 1, pivot
		/// x = 0, zero x offset, y untouched.
		/// </summary>
		public void RefreshTeamSpecifics()
		{
			RectTransform rt = abilitiesViz.transform as RectTransform;

			rt.anchorMax = new Vector2(1, rt.anchorMax.y);
			rt.anchorMin = new Vector2(1, rt.anchorMin.y);
			rt.pivot = new Vector2(0, rt.pivot.y);
			rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
		}

		public void SetAbilitiesVisibility(bool _visible)
		{
			showAbilitiesPanel = _visible;
		}

		/// <summary>
		/// Detaching here stops the squadron's events from calling into a destroyed component.
		/// </summary>
		private void OnDestroy()
		{
			RemoveListeners();
			attachedSquadron = null;
		}
		private void RemoveListeners()
		{
			if (attachedSquadron != null)
			{
				attachedSquadron.OnLifeChanged -= OnLifeChangedCb;

				if (attachedSquadron is HexCellObject)
				{
					(attachedSquadron as HexCellObject).OnShieldChanged -= OnShieldChangeCb;
				}
			}
		}

		/// <summary>
		/// Life is event-driven through OnLifeChangedCb; these three parts have no change events
		/// here, so they are polled.
		/// </summary>
		private void Update()
		{
			RefreshState();
			RefreshTimedAbility();
			RefreshStatusBar();
		}

		private void OnLifeChangedCb(ISquadron _squadron, float _deltaLife)
		{
			RefreshLife(_squadron);
			RefreshState();
		}

		/// <summary>
		/// Life is rounded to a whole number; with no separate max label both go into one
		/// "life/max" string. Example: Life 20 of LifeMax 100 fills a fifth of the bar in the
		/// danger colour, while 50 gives the broken colour.
		/// </summary>
		public void RefreshLife(ISquadron _squadron)
		{
			if (squadronHullMaxTMP == null)
			{
				squadronHullTMP.text = _squadron.Life.ToString("0") + "/" + _squadron.LifeMax;
			}
			else
			{
				squadronHullTMP.text = _squadron.Life.ToString("0");
				squadronHullMaxTMP.text = _squadron.LifeMax.ToString();
			}

			float lifePercent = _squadron.Life / _squadron.LifeMax;
			squadronHullBarImage.fillAmount = lifePercent;
			if (lifePercent > SECOND_TIER)
			{
				squadronHullBarImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
			}
			else if (lifePercent < FIRST_TIER)
			{
				squadronHullBarImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultDanger;
			}
			else
			{
				squadronHullBarImage.color = GameConfig.Configuration.ColorsConfiguration.DefaultBroken;
			}

			// With WreckedLife 30 and LifeMax 100 the second patched indicator's left anchor moves
			// to 0.3 of the bar.
			if (patchedIndicators.Length > 1)
				{
				RectTransform rectTr = patchedIndicators[1].transform as RectTransform;
				float xLifePatchedPercent = _squadron.WreckedLife / _squadron.LifeMax;
				rectTr.anchorMin = rectTr.anchorMin.EWithX(xLifePatchedPercent);
			}
		}

		/// <summary>
		/// Prevent memory leaks. Always call this when you are done using the panel (and this object will become still be accessible from within listeners).
		/// </summary>
		public void UnregisterSquadron()
		{
			RemoveListeners();
		}
	}
}
