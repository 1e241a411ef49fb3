/*
 * Keeps one UnlockItem per key with two flags: unlockable and unlocked. Each call reads the stored
 * entry, or a default one for an unknown key, changes it and writes it back. AddUnlocked raises
 * OnUnlocked. Saving keeps only unlocked entries with round-trip timestamps, and loading replays
 * them through AddUnlocked into a fresh model. A loaded model therefore has no unlockable-only
 * entries.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Serialization;
using CryingSuns.Tools.Internationalization;
using UnityEngine.Events;

namespace CryingSuns.PlayerStatus {
	public class UnlocksModel : IEnumerable<UnlockItem>, System.Collections.IEnumerable {
		public event UnityAction<UnlockItem> OnUnlocked;

		public void AddUnlockable( string _unlockKey ) {
			unlockItems.TryGetValue( _unlockKey, out var item );
			// item would be default UnlockItem of isUnlocked = false, isUnlockable=false in case of unknown unlock item
			item.isUnlockable = true;
			item.unlockKey                = _unlockKey;
			unlockItems[ _unlockKey ]     = item;
		}

		/// <summary>
		/// An existing isUnlockable flag is kept. A repeat call overwrites unlockedAt and raises
		/// OnUnlocked again.
		/// </summary>
		public void AddUnlocked( string _unlockKey, DateTime _unlockedAt ) {
			unlockItems.TryGetValue( _unlockKey, out var item );
			item.isUnlocked = true;
			item.unlockKey  = _unlockKey;
			item.unlockedAt = _unlockedAt;

			unlockItems[ _unlockKey ] = item;

			OnUnlocked?.Invoke( item );
		}

		public bool IsUnlockable( string _unlockKey ) {
			return unlockItems.TryGetValue( _unlockKey, out var item ) && item.isUnlockable;
		}

		public bool IsUnlocked( string _unlockKey ) {
			return unlockItems.TryGetValue( _unlockKey, out var item ) && item.isUnlocked;
		}

		/// <summary>
		/// Entries that are only unlockable are dropped here. Timestamps use the
		/// culture-independent "o" pattern.
		/// </summary>
		public SerializableUnlocksModelData ToSerialisableData() {
			var _serializedItems = new List<SerializableUnlockItemData>();

			foreach ( var keyValue in unlockItems ) {
				var item = keyValue.Value;
				if ( item.isUnlocked ) {
					_serializedItems.Add(new SerializableUnlockItemData {
							unlockKey  = item.unlockKey,
							unlockedAt = item.unlockedAt.ToString( "o", System.Globalization.DateTimeFormatInfo.InvariantInfo )
					});
				}
			}

			return new SerializableUnlocksModelData {
					items = _serializedItems,
			};
		}

		public static UnlocksModel CreateFromData( SerializableUnlocksModelData _serializedUnlocksModelData ) {
			var model = new UnlocksModel();

			foreach ( var serializedItem in _serializedUnlocksModelData.items ) {
				// The model was just created, so nothing listens to OnUnlocked while loading. If a
				// key is duplicated in the data, its last timestamp wins.
				model.AddUnlocked( serializedItem.unlockKey, DateTime.Parse( serializedItem.unlockedAt ) );
			}

			return model;
		}

		/// <summary>
		/// Enumeration yields every stored entry, including unlockable-only ones.
		/// </summary>
		IEnumerator<UnlockItem> IEnumerable<UnlockItem>.GetEnumerator() {
			return unlockItems.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return unlockItems.Values.GetEnumerator();
		}

		// Data

		readonly Dictionary<string, UnlockItem> unlockItems = new Dictionary<string, UnlockItem>();
	}
}
