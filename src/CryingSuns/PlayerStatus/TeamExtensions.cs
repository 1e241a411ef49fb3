/*
 * Extension methods on Team that decide hostility and alliance and pick display colors. IsEnemyOf
 * holds the core rule, IsAllyOf is built on it, and the ITeamed overloads pass the object's Team
 * through. The two static flags change how Team.all relates to player and enemy. Colors come from
 * the global color configuration.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.PlayerStatus {
	public static class TeamExtensions {
		/// <summary>
		/// These flags are process-wide static state, so setting one changes the result of every
		/// later IsEnemyOf and IsAllyOf call.
		/// </summary>
		public static bool enemyIsAllyOfNeutral  = false;
		public static bool playerIsAllyOfNeutral = false;

		/// <summary>
		/// Example: player vs enemy gives true, and player vs none gives false. all vs player gives
		/// true unless playerIsAllyOfNeutral is set. The same team on both sides always gives
		/// false.
		/// </summary>
		public static bool IsEnemyOf( this Team _team, Team _otherTeam ) {
			bool aIsNeutral  = _team      == Team.none || _otherTeam == Team.none;
			bool differentTeams = _team      != _otherTeam;
			bool neutralAlliedWithPlayer = _team      == Team.all && _otherTeam  == Team.player && playerIsAllyOfNeutral;
			bool neutralAlliedWithEnemy = _team     == Team.all && _otherTeam  == Team.enemy  && enemyIsAllyOfNeutral;
			bool playerAlliedWithNeutral = _otherTeam == Team.all && _team      == Team.player && playerIsAllyOfNeutral;
			bool enemyAlliedWithNeutral = _otherTeam == Team.all && _team      == Team.enemy  && enemyIsAllyOfNeutral;
			return differentTeams && !aIsNeutral && !neutralAlliedWithPlayer && !neutralAlliedWithEnemy && !playerAlliedWithNeutral && !enemyAlliedWithNeutral;
		}


		public static bool IsEnemyOf( this Team _team, ITeamed _teamed ) {
			return _team.IsEnemyOf( _teamed.Team );
		}

		public static bool IsAllyOf( this Team _team, Team _otherTeam ) {
			bool aIsNeutral = _team == Team.none || _otherTeam == Team.none;
			// Same-team pairs count as allies, for example player with player. none is never an
			// ally. all with enemy is an ally only when enemyIsAllyOfNeutral is set.
			return !_team.IsEnemyOf( _otherTeam ) && !aIsNeutral;
		}

		public static bool IsAllyOf( this Team _team, ITeamed _teamed ) {
			return _team.IsAllyOf( _teamed.Team );
		}
		
		/// <summary>
		/// Only player and enemy have an opposite; every other value, including all, maps to none.
		/// </summary>
		public static Team GetOppositeTeam(this Team _team) {
			switch ( _team ) {
				case Team.player:
					return Team.enemy;
				case Team.enemy:
					return Team.player;
				default:
					return Team.none;
			}
		}

		public static Color GetTeamColor( this Team _team ) {
			var conf = GameConfig.Configuration.ColorsConfiguration;

			switch ( _team ) {
				case Team.player:
					return conf.PrimaryColor;
				case Team.enemy:
					return conf.EnemyColorDefault;
				default:
					return conf.DefaultNeutral;
			}
		}

		public static Color GetTeamBgColor( this Team _team ) {
			return GetTeamColor( _team ).EDarken( 0.5f, 0.5f );
		}
	}
}
