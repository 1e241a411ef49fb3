/*
 * Declares a serializable chapter vignette that pairs a number with a sprite, along with the
 * database types and difficulty levels.
 */
using UnityEngine;

namespace CryingSuns
{
    [System.Serializable]
    public struct ChapterVignette
    {
        public int Number;
        public Sprite Image;
    }

    public enum DatabaseType
	{
		Battleships,
        BattleshipWeapons,
        Dialogs,
        Events,
        TagFilters,
        FightConfigurations,
        Officers,
        Outcomes,
        Prefabs,
        StationSprites,
        Squadrons,
        SystemAmbiances,
        AiConfigs,
        Shops,
        /// <summary>
        /// none and any are 14 and 15, between real types, so checks for them cannot rely on a
        /// range. Battleships, not none, is the default 0.
        /// </summary>
        none,
        any,
        Battlegrounds,
        Environments,
        AuxiliarySystems,
        ExpeditionModifiers,
        BossSuperPower,
        Achievements
    }

    public enum Difficulty
    {
        /// <summary>
        /// None is 0, below Easy, so an unset difficulty reads None.
        /// </summary>
        None,
        Easy,
        Normal,
        Hard
    }
}
