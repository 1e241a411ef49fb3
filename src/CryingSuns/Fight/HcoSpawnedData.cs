/*
 * Serializable definition of a spawned cell object, read by HcoSpawned for its key, lifespan,
 * damage, armor piercing, teleport range, blocking, icon and modifiers.
 */
using CryingSuns.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Fight
{

	[System.Serializable]
	public struct HcoSpawnedData : IDefinitionSubItem
	{
		[Tooltip("True for spawning an hco")]
		public bool enabled;
		[Tooltip("The prefab with key hco-TheKeyHere-viz will be used as the visual prefab")]
		[UnityEngine.Serialization.FormerlySerializedAs("persistingHcoKey")]
		public string spawnedHcoKey;
		[Tooltip("Lifespan of the Hco in seconds")]
		public float hcoLifeSpan;
		[Tooltip("Damages per seconds dealt to unit going through this")]
		public float damagePerSec;
		[Tooltip("Damages dealt to unit entering this cell")]
		public float damagesUponEntering;
		[Tooltip("Distance at which any squadron will be teleported upon entering the same cell. >0 to enable.")]
		public bool isAbleToPierceArmor;
		[Tooltip("True if can damage battleship")]
		public int teleportDistance;
		public int teleportDistanceMax;
		public bool blocking;
		public Sprite icon;
		/// <summary>
		/// Every modifier needs a Duration above 0, otherwise HcoSpawned asserts when applying it.
		/// </summary>
		public List<HcoModifierData> modifiers;

		public string SpawnedHcoVizPrefabKey => HexCellObject.KeyToPrefabVizKey(spawnedHcoKey);
		public string SpawnedHcoUIPrefabKey => HexCellObject.KeyToPrefabUIKey(spawnedHcoKey);

		/// <summary>
		/// Only the enabled flag decides this; the other fields are not checked.
		/// </summary>
		public bool HasSomethingToSpawn() => enabled;
		/// <summary>
		/// Returns null when the list is null or empty.
		/// </summary>
		public HcoModifierData GetFirstModifier()
		{
			HcoModifierData _res = null;
			if (modifiers != null && modifiers.Count > 0)
			{
				_res = modifiers[0];
			}
			return _res;
		}
	}
}
