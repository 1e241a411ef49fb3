/*
 * Fills a weapon info panel from a battleship weapon. It shows the icon, the localized name,
 * damage, firing delay, an optional special description, the piercing and grid markers, the impact
 * cells and a tier icon. AttachTo does all of this in one pass and can be called again for another
 * weapon. Its main toggles are set in both directions, and the tier icon holder is emptied before
 * it is refilled.
 */
using System;
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns
{
	public class WeaponInfoUI : MonoBehaviour
	{
		[SerializeField]
		private Image weaponIcon;

		[SerializeField]
		private Transform tierIconHolder;

		[SerializeField]
		private TMP_Text weaponNameTMP;

		[SerializeField]
		private GameObject nonPiercerWeapon;

		[SerializeField]
		private GameObject nonGridWeapon;

		[SerializeField]
		private GameObject specialDescriptionHolder;

		[SerializeField]
		private TMP_Text specialDescriptionTMP;

		[SerializeField]
		private MiniHexGabaritUI impactZone;

		[SerializeField]
		private TMP_Text damagesText;

		[SerializeField]
		private TMP_Text delayText;

		public void AttachTo(IBattleshipWeapon _unit)
		{
			BattleshipWeaponDefinition battleshipWeaponDefinition = _unit.GetDefinition();
			// Null unless the weapon is a DeployableWeapon; only then is an effect lifetime
			// scaled.
			DeployableWeapon deployableWeapon = _unit as DeployableWeapon;
			ColorsConfiguration colorsConfiguration = GameConfig.Configuration.ColorsConfiguration;
			weaponIcon.sprite = battleshipWeaponDefinition.Icon;
			weaponNameTMP.text = battleshipWeaponDefinition.I18nName;
			ProjectileData projectileData = battleshipWeaponDefinition.WeaponData.ProjectileData;
			// Weapons that leave a damage-over-time effect show a per-attack value of 1 next to
			// their per-second damage, instead of the projectile damage.
			if (projectileData.HasSpawnedDOT())
			{
				string arg = projectileData.weaponHcoData.damagePerSec.ERoundStr();
				damagesText.text = i18n.t("cs.squadrons.weapon.damage.value", "DAMAGEPERATTACK", 1f.ERoundStr(), "DPSVALUE", arg);
			}
			else
			{
				damagesText.text = projectileData.damages.ERoundStr();
			}
			// The delay is the reciprocal of the fire rate: 2 shots per second shows 0.5 seconds.
			delayText.text = i18n.t("cs.metrics.seconds.value", "VALUE", (1f / _unit.FireBySecond).ERoundStr());
			// A rate above the base rate means a shorter delay and takes the positive color, a
			// lower rate the negative color, and an equal rate stays uncolored.
			if (_unit.FireBySecond > _unit.BaseFireBySecond)
			{
				delayText.text = delayText.text.EColorize(colorsConfiguration.DefaultPositive);
			}
			else if (_unit.FireBySecond < _unit.BaseFireBySecond)
			{
				delayText.text = delayText.text.EColorize(colorsConfiguration.DefaultNegative);
			}
			// A localized description keyed by the weapon id wins over the generated ones; the
			// branches are exclusive, so only the first match is shown.
			string descriptionKey = "cs.weapon.description." + _unit.Id;
			bool spawnsTeleport = projectileData.weaponHcoData.HasSomethingToSpawn() && projectileData.weaponHcoData.teleportDistance > 0;
			if (i18n.HasT(descriptionKey))
			{
				specialDescriptionTMP.text = i18n.t(descriptionKey);
				specialDescriptionHolder.gameObject.SetActive(value: true);
			}
			else if (projectileData.HasSpawnedDOT())
			{
				specialDescriptionHolder.gameObject.SetActive(value: true);
				float lifeSpan = projectileData.weaponHcoData.hcoLifeSpan;
				if (deployableWeapon != null)
				{
					// A lifetime of 4 with an EffectLastingFactor of 1.5 is shown as 6.
					lifeSpan *= deployableWeapon.Weapon.EffectLastingFactor;
				}
				specialDescriptionTMP.text = i18n.t("cs.weapon.persistance.info.text", "PERSISTANCE_LIFESPAN", lifeSpan.ERoundStr());
			}
			else if (projectileData.weaponFlakBehaviour.HasFlakImpact)
			{
				specialDescriptionHolder.gameObject.SetActive(value: true);
				specialDescriptionTMP.text = i18n.t("cs.weapon.flak.info", "COUNT", projectileData.weaponFlakBehaviour.NumberOfImpactedCells.ToString());
			}
			else if (spawnsTeleport)
			{
				specialDescriptionHolder.gameObject.SetActive(value: true);
				specialDescriptionTMP.text = i18n.t("cs.weapon.teleport.info", "DISTANCE", projectileData.weaponHcoData.teleportDistance.ToString());
			}
			else if (_unit.Id.Contains("sub-zero"))
			{
				// Matches by substring of the id and reads the first projectile modifier's
				// duration, so such weapons need at least one modifier.
				specialDescriptionTMP.text = i18n.t("cs.weapon.description.sub-zero", "DURATION", projectileData.projectileModifiers[0].Duration.ToString());
				specialDescriptionHolder.gameObject.SetActive(value: true);
			}
			else if (_unit.Id.Contains("blocking"))
			{
				float lifeSpan = projectileData.weaponHcoData.hcoLifeSpan;
				if (deployableWeapon != null)
				{
					lifeSpan *= deployableWeapon.Weapon.EffectLastingFactor;
				}
				specialDescriptionTMP.text = i18n.t("cs.weapon.description.blocking", "PERSISTANCE_LIFESPAN", lifeSpan.ERoundStr());
				specialDescriptionHolder.gameObject.SetActive(value: true);
			}
			else if (projectileData.HeatFactor != 1f && projectileData.isAbleToPierceArmour)
			{
				// Only armor-piercing weapons with a heat factor other than 1 show it: a factor of
				// 1.5 takes the positive color and 0.5 the negative.
				string heatFactorText = projectileData.HeatFactor.ERoundStr() + "x";
				if (projectileData.HeatFactor > 1f)
				{
					heatFactorText = heatFactorText.EColorize(colorsConfiguration.DefaultPositive);
				}
				else
				{
					heatFactorText = heatFactorText.EColorize(colorsConfiguration.DefaultNegative);
				}
				specialDescriptionTMP.text = i18n.t("cs.weapon.description.heatFactor", "FACTORx", heatFactorText);
				specialDescriptionHolder.gameObject.SetActive(value: true);
			}
			else
			{
				specialDescriptionHolder.gameObject.SetActive(value: false);
			}
			if (projectileData.isAbleToPierceArmour)
			{
				nonPiercerWeapon.SetActive(value: false);
			}
			else
			{
				nonPiercerWeapon.SetActive(value: true);
				// Expects at least three children: the first holds the label text and the third is
				// switched on here.
				nonPiercerWeapon.transform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>().text = i18n.t("cs.unit.info.nonpiercer");
				nonPiercerWeapon.transform.GetChild(2).gameObject.SetActive(value: true);
			}
			if (projectileData.noFieldDamage)
			{
				nonGridWeapon.SetActive(value: true);
			}
			else
			{
				nonGridWeapon.SetActive(value: false);
			}
			impactZone.DisplayImpactedCells(projectileData.gabarit);
			PrefabDefinition tierIconPrefab = battleshipWeaponDefinition.GetTierIconPrefab();
			if (tierIconHolder != null)
			{
				// Old tier icons are removed so repeated calls do not stack them; without a prefab
				// the holder stays empty.
				tierIconHolder.DestroyChildren();
			}
			if (tierIconPrefab != null && tierIconHolder != null)
			{
				tierIconPrefab.InstantiateIn<IconPrefab>(tierIconHolder);
			}
		}
	}
}
