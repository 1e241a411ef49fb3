/*
 * Holds one upgrade's level, kept within 0..MaxLevel, and builds its localized texts. Setting
 * CurrentLevel ignores out-of-range or unchanged values and otherwise raises OnLevelChanged.
 * Description keys are built from the lowercased type name plus a level suffix. Placeholders are
 * filled from the upgrade configuration or the player's battleship. When no level-specific key
 * exists, the type key is used instead.
 */
using System;
using CryingSuns.Outcomes;
using CryingSuns.Serialization;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.PlayerStatus {
	public class UpgradeItem {
		public UpgradeType Type { get; private set; }
		private int        maxLevel;

		public int MaxLevel { get { return maxLevel; } }

		/// <summary>
		/// The check uses equality, and the constructor does not clamp, so a current level above
		/// max reads as not at max.
		/// </summary>
		public bool IsAtMaxLevel { get { return MaxLevel == CurrentLevel; } }

		public string LevelDescription { get { return GetLevelDescription(Type, CurrentLevel); } }

		/// <summary>
		/// -1 means "the level after the current one". With CurrentLevel 2 and MaxLevel 3, level 3
		/// is described; with CurrentLevel 3, level 4 fails CanChangeToLevel and the "nomore" text
		/// is returned.
		/// </summary>
		public string NextLevelDescription( int _level = -1 ) {
			int level = _level;
			if ( _level == -1 ) level = CurrentLevel + 1;

			if ( CanChangeToLevel( level ) ) {
				return GetLevelDescription( Type, level );
			}
			else return "cs.upgrade.nomore".t();
		}

		public string Description { get { return GetDescription(Type, CurrentLevel); } }
		public string Title        { get { return GetUpgradeTitle (Type);  } }

		private int currentlevel;

		// event
		public UnityAction<UpgradeItem> OnLevelChanged;

		public int CurrentLevel {
			get { return currentlevel; }
			set {
				// An out-of-range value is silently ignored and raises no event.
				if ( value != currentlevel && CanChangeToLevel( value ) ) {
					currentlevel = value;
					OnLevelChanged?.Invoke( this );
				}
			}
		}

		/// <summary>
		/// The constructor sets fields directly, so it neither validates the level nor raises
		/// OnLevelChanged.
		/// </summary>
		public UpgradeItem( UpgradeType _type, int _maxLevel = 0, int _currentLevel = 0 ) {
			Type         = _type;
			currentlevel = _currentLevel;
			maxLevel     = _maxLevel;
		}

		public bool CanChangeToLevel( int _newLevel ) {
			return _newLevel >= 0 && _newLevel <= MaxLevel;
		}

		/// <summary>
		/// Example: HeatCapacitor at level 2 looks up "cs.upgrade.type.heatcapacitor.level-2"; if
		/// that key has no translation, the plain type key is used at the end.
		/// </summary>
		public static string GetLevelDescription( UpgradeType _type, int _level ) {
			var key          = "cs.upgrade.type." + _type.ToString().ToLower();
			var keyWithLevel = key                              + ".level-" + _level;
			var config       = GameConfig.ProdConfiguration.UpgradeConfiguration;



			if ( keyWithLevel.HasT() ) {
				switch ( _type ) {
					case UpgradeType.HeatCapacitor:
						var float1 = config.GetMaxHeat( _level );
						return keyWithLevel.t( "NUMBER", float1.ToString() );

					case UpgradeType.Hull:
						float life = 0;
						// Without a player state, the shown life stays 0.
						if ( GameState.PlayerState != null ) {
							var battleshipState = GameState.PlayerState.Battleship;
							// Example: 10 life added per level at level 2 on a 50-life structure
							// gives 70.
							life = config.GetLifeAdded() * _level + battleshipState.BattleshipDef.StructuresLife;
						}

						return keyWithLevel.t( "NUMBER", life.ToString() );
					case UpgradeType.HullBar:
						// The shown number is one more than the level, so level 0 shows 1.
						return keyWithLevel.t( "NUMBER", ( _level + 1 ).ToString() );
					case UpgradeType.SquadronDock:
					case UpgradeType.WeaponDock:
					case UpgradeType.SquadronsSupportDock:
					case UpgradeType.WeaponsSupportDock: 
					case UpgradeType.HullSupportDock:
						return keyWithLevel.t( "NUMBER", _level.ToString());
					case UpgradeType.SquadronLockReduction:
						var numberOfSeconds = config.GetSquadronLockTime( _level );
						return keyWithLevel.t( "NUMBER", numberOfSeconds.ToString() );
					case UpgradeType.Refuel:
						var one   = "PERCENT1";
						var two   = "PERCENT2";
						var three = "PERCENT3";
						// Levels 0 and 1 both read refuel entry 0; from level 1 on, level n reads
						// entry n-1, so level 3 reads index 2.
						if ( _level == 0 ) {
							return keyWithLevel.t( one, config.additionalRefuelPercentsByLevel[ _level ].oneFuelPercent.ToString(),
																				two, config.additionalRefuelPercentsByLevel[ _level ].twoFuelPercent.ToString(),
																				three, config.additionalRefuelPercentsByLevel[ _level ].threeFuelPercent.ToString()
																				);
						}

						return keyWithLevel.t( one, config.additionalRefuelPercentsByLevel[ _level - 1 ].oneFuelPercent.ToString(),
																		two, config.additionalRefuelPercentsByLevel[ _level - 1 ].twoFuelPercent.ToString(),
																		three, config.additionalRefuelPercentsByLevel[ _level - 1 ].threeFuelPercent.ToString()
																		);


					case UpgradeType.LongRangeScanner:
						return keyWithLevel.t( "NUMBER", _level.ToString() );
					case UpgradeType.ExpeditionImprovedRetreat:
						// The retreat fraction is turned into a whole percent by flooring, so
						// 0.255 shows as 25.
						int floor = Mathf.FloorToInt( 100.0f * config.GetExpeditionRetreatPercent( _level ) );
						return keyWithLevel.t( "NUMBER_OF_RETREAT", _level.ToString(), "RETREAT_LOSS_PERCENT", floor.ToString() );
					default:
						// Any type not listed above trips the assertion and returns placeholder
						// text.
						Assert.IsFalse( true, "Not Not Not an upgrade " + _type );
						return "This is not an upgrade";
				}
			}

			return key.t();
		}

		public static string GetDescription( UpgradeType _type, int _level ) {
			var keyPrefix = "cs.upgrade.type." + _type.ToString().ToLower() + ".description";
			return keyPrefix.t();
		}

		/// <summary>
		/// Title keys keep the enum name's case, unlike the lowercased type keys above.
		/// </summary>
		public static string GetUpgradeTitle( UpgradeType _type ) {
			var keyPrefix = "cs.upgrade.title." + _type.ToString();
			return keyPrefix.t();
		}
	}
}
