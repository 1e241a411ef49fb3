/*
 * Serializable modifier entry naming the HcoAttribute it changes, the modifier type, its value, a
 * key and subkey, and a duration. All of it is exposed through read-only properties, so the values
 * come only from serialized data.
 */
using CryingSuns.Tools;


using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
	[System.Serializable]
	public class HcoModifierData : IDefinitionSubItem
	{
		public HcoAttribute ModifiedAttribute { get => modifiedAttribute; }
		public AttributeModifierType Type { get => type; }
		public float Value { get => value; }
		public string Key { get => key; }
		public string SubKey { get => subKey; }
		public float Duration { get => duration; }

		/// <summary>
		/// Serialized but hidden in the inspector.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected string editorLabel = "modifierData";
		[SerializeField]
		private float duration = -1f;

		public HcoModifierData()
		{

		}

		[SerializeField]
		private string key;
		[SerializeField]
		private string subKey;
		[SerializeField]
		private HcoAttribute modifiedAttribute;
		[SerializeField]
		private AttributeModifierType type;
		[SerializeField]
		private float value;
	}
}
