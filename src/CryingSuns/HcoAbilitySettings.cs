/*
 * Holds tuning values for each Hco ability as private Unity-serialized fields grouped under
 * inspector headers: durations, delays, speed and damage factors, per-kind damage lists, a
 * projectile setup, database ids and icons. Read-only properties hand these values to callers, and
 * GetSpriteForAbility maps an HcoAbilityName to the matching icon property. Nothing is computed
 * from the values here. The code that reads each property decides how the value is used. Because
 * the type is a struct, a copy gets its own numbers and strings, but its List fields still refer
 * to the same list objects as the original.
 */
using CryingSuns.Fight;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns
{
	[Serializable]
	public struct HcoAbilitySettings : IDefinitionSubItem
	{
		#region Serialized data

		/// <summary>
		/// Unity stores these values by field name, so renaming a field drops its saved value
		/// unless the old name is mapped. The Header attributes only group fields in the inspector
		/// and have no effect at runtime.
		/// </summary>
		[Header("Stasis")]
		[SerializeField]
		private float stasisEffectDuration;
		[SerializeField]
		private float stasisSpeedFactor;
		[SerializeField]
		private float statisFireRateFactor;
		[SerializeField]
		private Sprite squadronAbilityStasisIcon;
		/// <summary>
		/// The GenericDatabaseId attribute marks this string as a key for the Prefabs database. The
		/// field holds that key, not a loaded prefab.
		/// </summary>
		[SerializeField]
		[GenericDatabaseId(DatabaseType.Prefabs, true)]
		private string statisFXPrefabId;

		[Header("Shield Generator")]
		[SerializeField]
		private float shieldGeneratorTimeBetweenDistribution;
		[SerializeField]
		private Sprite shieldGeneratorIcon;

		[Header("Auto Shield")]
		[SerializeField]
		private float autoShieldTimeBetweenDistribution;
		[SerializeField]
		private Sprite autoShieldIcon;

		[Header("Kamikaze")]
		[SerializeField]
		private float squadronAbilityKamikazeDamagesPerTier;
		[SerializeField]
		private float squadronAbilityKamikazeDamagesBase;
		[SerializeField]
		private Sprite squadronAbilityKamikazeIcon;

		[Header("Stealth")]
		[SerializeField]
		private float squadronAbilityStealthDelay;
		[SerializeField]
		private float squadronAbilityStealthDamageFactor;
		[SerializeField]
		private Sprite stealthIcon;
		[SerializeField]
		private float squadronAbilityStealthDiscoverTime;

		[Header("Super Stealth")]
		[SerializeField]
		private float squadronAbilitySuperStealthDelay;
		[SerializeField]
		private Sprite superStealthIcon;

		[Header("StealthEmp")]
		[SerializeField]
		private Sprite stealthEmpIcon;
		[SerializeField]
		private float stealthEmpDuration;

		[Header("TeleportEmp")]
		[SerializeField]
		private Sprite teleportEmpIcon;
		[SerializeField]
		private float teleportEmpDuration;

		[Header("Decoy")]
		[SerializeField]
		private Sprite squadronAbilityDecoyIcon;

		[Header("Nano")]
		[SerializeField]
		private Sprite squadronAbilityNanoIcon;

		[Header("Guerilla")]
		[SerializeField]
		private Sprite squadronAbilityGuerillaIcon;

		[Header("Mago")]
		[SerializeField]
		private float squadronAbilityMagoDelay;
		[SerializeField]
		private Sprite squadronAbilityMagoIcon;

		[Header("Bull")]
		[SerializeField]
		private int bullAccelerationDistance;
		[SerializeField]
		private float bullInitSpeedFactor;
		[SerializeField]
		private float bullMaxSpeedFactor;
		[SerializeField]
		private Sprite squadronAbilityBullIcon;
		/// <summary>
		/// There is one damage list per squadron kind. The Bull...Damages properties return these
		/// same list instances, so a caller that edits a returned list changes the settings
		/// themselves.
		/// </summary>
		[SerializeField]
		private List<float> droneBullDamages;
		[SerializeField]
		private List<float> fregateBullDamages;
		[SerializeField]
		private List<float> fighterBullDamages;

		[Header("SuperLongRange")]
		[SerializeField]
		private float superLongRangeDelay;
		[SerializeField]
		private ProjectileData superLongRangeProjectileData;
		[SerializeField]
		private List<float> superLongRangedamagePerTier;
		[SerializeField]
		private Sprite superLongRangeIcon;

		[Header("Replicant")]
		[SerializeField]
		private float replicantDelay;
		/// <summary>
		/// The GenericDatabaseId attribute marks this string as a key for the Squadrons database,
		/// in the same way as the stasis FX prefab id.
		/// </summary>
		[SerializeField]
		[GenericDatabaseId(DatabaseType.Squadrons, true)]
		private string replicantSquadronId;
		[SerializeField]
		private Sprite replicantIcon;

		[Header("Recyling")]
		[SerializeField]
		private float recyclingDelay;

		[Header("Basic tech")]
		[SerializeField]
		private Sprite basicTechIcon;

		[Header("Scrap stealer")]
		[SerializeField]
		private float scrapStealerMaxByTier;
		[SerializeField]
		private float scrapStealerMaxBase;
		[SerializeField]
		private float scrapStealerScrapStolenByDamage;
		[SerializeField]
		private Sprite scrapStealerIcon;

		[Header("Regen")]
		[SerializeField]
		private float regenDelay;
		[SerializeField]
		private float regenAmount;
		[SerializeField]
		private Sprite regenIcon;

		#endregion


		/// <summary>
		/// Each property only returns its field. Several public names differ from the serialized
		/// ones, such as StasisIcon for squadronAbilityStasisIcon or BullFrigateDamages for
		/// fregateBullDamages.
		/// </summary>
		public float StasisEffectDuration { get { return stasisEffectDuration; } }

		public float StasisSpeedFactor { get { return stasisSpeedFactor; } }

		public float StatisFireRateFactor { get { return statisFireRateFactor; } }

		public Sprite StasisIcon { get { return squadronAbilityStasisIcon; } }

		public string StatisFXPrefabId { get { return statisFXPrefabId; } }

		public float ShieldGeneratorTimeBetweenDistribution { get { return shieldGeneratorTimeBetweenDistribution; } }

		public Sprite ShieldGeneratorIcon { get { return shieldGeneratorIcon; } }

		public float AutoShieldTimeBetweenDistribution { get { return autoShieldTimeBetweenDistribution; } }

		public Sprite AutoShieldIcon { get { return autoShieldIcon; } }

		public float KamikazeDamagesPerTier { get { return squadronAbilityKamikazeDamagesPerTier; } }

		public float KamikazeDamagesBase { get { return squadronAbilityKamikazeDamagesBase; } }

		public Sprite KamikazeIcon { get { return squadronAbilityKamikazeIcon; } }

		public float StealthDelay { get { return squadronAbilityStealthDelay; } }

		public float StealthDamageFactor { get { return squadronAbilityStealthDamageFactor; } }

		public Sprite StealthIcon { get { return stealthIcon; } }

		public float SquadronAbilityStealthDiscoverTime { get { return squadronAbilityStealthDiscoverTime; } }

		public float SuperStealthDelay { get { return squadronAbilitySuperStealthDelay; } }

		public Sprite SuperStealthIcon { get { return superStealthIcon; } }

		public Sprite StealthEmpIcon { get { return stealthEmpIcon; } }

		public float StealthEmpDuration { get { return stealthEmpDuration; } }

		public Sprite TeleportEmpIcon { get { return teleportEmpIcon; } }

		public float TeleportEmpDuration { get { return teleportEmpDuration; } }

		public Sprite DecoyIcon { get { return squadronAbilityDecoyIcon; } }

		public Sprite NanoIcon { get { return squadronAbilityNanoIcon; } }

		public Sprite GuerillaIcon { get { return squadronAbilityGuerillaIcon; } }

		public float MagoDelay { get { return squadronAbilityMagoDelay; } }

		public Sprite MagoIcon { get { return squadronAbilityMagoIcon; } }

		public int BullAccelerationDistance { get { return bullAccelerationDistance; } }

		public float BullInitSpeedFactor { get { return bullInitSpeedFactor; } }

		public float BullMaxSpeedFactor { get { return bullMaxSpeedFactor; } }

		public Sprite BullIcon { get { return squadronAbilityBullIcon; } }

		public List<float> BullDroneDamages { get { return droneBullDamages; } }

		public List<float> BullFrigateDamages { get { return fregateBullDamages; } }

		public List<float> BullFighterDamages { get { return fighterBullDamages; } }

		public float SuperLongRangeDelay { get { return superLongRangeDelay; } }

		public ProjectileData SuperLongRangeProjectileData { get { return superLongRangeProjectileData; } }

		public List<float> SuperLongRangedamagePerTier { get { return superLongRangedamagePerTier; } }

		public Sprite SuperLongRangeIcon { get { return superLongRangeIcon; } }

		public float ReplicantDelay { get { return replicantDelay; } }

		public string ReplicantSquadronId { get { return replicantSquadronId; } }

		public Sprite ReplicantIcon { get { return replicantIcon; } }

		public float RecyclingDelay { get { return recyclingDelay; } }

		public Sprite BasicTechIcon { get { return basicTechIcon; } }

		public float ScrapStealerMaxByTier { get { return scrapStealerMaxByTier; } }

		public float ScrapStealerMaxBase { get { return scrapStealerMaxBase; } }

		public float ScrapStealerScrapStolenByDamage { get { return scrapStealerScrapStolenByDamage; } }

		public Sprite ScrapStealerIcon { get { return scrapStealerIcon; } }

		public float RegenDelay { get { return regenDelay; } }

		public float RegenAmount { get { return regenAmount; } }

		public Sprite RegenIcon { get { return regenIcon; } }

		/// <summary>
		/// Returns the icon property that matches the given ability. Any HcoAbilityName value added
		/// later without a case here falls through to the assertion at the end of the method.
		/// </summary>
		public Sprite GetSpriteForAbility(HcoAbilityName _abilityName)
		{
			switch (_abilityName)
			{
				case HcoAbilityName.Kamikaze:
					return KamikazeIcon;
				case HcoAbilityName.Decoy:
					return DecoyIcon;
				case HcoAbilityName.Stasis:
					return StasisIcon;
				case HcoAbilityName.Stealth:
					return StealthIcon;
				case HcoAbilityName.ShieldGenerator:
					return ShieldGeneratorIcon;
				case HcoAbilityName.Nano:
					return NanoIcon;
				case HcoAbilityName.Guerilla:
					return GuerillaIcon;
				case HcoAbilityName.SuperStealth:
					return SuperStealthIcon;
				case HcoAbilityName.StealthEmp:
					return StealthEmpIcon;
				case HcoAbilityName.Mago:
					return MagoIcon;
				case HcoAbilityName.Bull:
					return BullIcon;
				case HcoAbilityName.SuperLongRange:
					return SuperLongRangeIcon;
				case HcoAbilityName.Replicant:
					return ReplicantIcon;
				case HcoAbilityName.BasicTechnology:
					return BasicTechIcon;
				case HcoAbilityName.ScrapStealer:
					return ScrapStealerIcon;
				case HcoAbilityName.Regen:
					return RegenIcon;
				case HcoAbilityName.AutoShield:
					return AutoShieldIcon;
				case HcoAbilityName.TeleportEmp:
					return TeleportEmpIcon;
				case HcoAbilityName.Recycling:
					// This struct has no sprite field for Recycling, so the icon comes from
					// OfficerAbilityType.squadronRecycler through GetIcon.
					return OfficerAbilityType.squadronRecycler.GetIcon();
			}
			// Only reached for an ability with no case above. The assertion reports it, but Unity
			// assertions are compiled out of non-development builds, so callers there simply
			// receive null and must cope with it.
			UnityEngine.Assertions.Assert.IsTrue(false, "Unimplemented sprite for ability " + _abilityName);
			return null;
		}
	}
}
