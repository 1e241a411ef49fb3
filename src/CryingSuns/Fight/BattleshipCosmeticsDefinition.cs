/*
 * Holds the editor-set look and facts of one battleship: its 3D top-view prefab, a spawn position
 * for each side, display name, length, population, faction colour and unlocked image. Each value
 * is exposed through a read-only property, so runtime code can read it but not change it.
 */
using UnityEngine;
using CryingSuns.PlayerStatus;
using CryingSuns.Battleships;

namespace CryingSuns.Fight
{
    /// <summary>
    /// The menu entry lets designers create instances as project assets.
    /// </summary>
    [CreateAssetMenu(fileName = "new Battleship Cosmetics", menuName = "Crying Suns/Definitions/Battleship Cosmetics")]
    public class BattleshipCosmeticsDefinition : GenericDefinition
    {
        #region Fields
        [Header("Visuals")]
        [SerializeField] BattleshipTopViz shipPrefab3D;
        /// <summary>
        /// There are separate spawn points so the same prefab can be placed for either side of a
        /// fight.
        /// </summary>
        [SerializeField] Vector3 spawnPositionForEnemy;
        [SerializeField] Vector3 spawnPositionForPlayer;
        [SerializeField] string battleshipName;
        [Tooltip("Distance in meters")] [SerializeField] int length;
        [SerializeField] int population;
        [SerializeField] Color factionColor;
        [SerializeField] Sprite unlockedImage;
        #endregion Fields
        #region Properties
        public BattleshipTopViz ShipPrefab3D => shipPrefab3D;
        public Vector3 SpawnPositionForEnemy => spawnPositionForEnemy;
        public Vector3 SpawnPositionForPlayer => spawnPositionForPlayer;
        public string BattleshipName => battleshipName;
        public int Length => length;
        public int Population => population;
        public Color FactionColor => factionColor;
        public Sprite UnlockedImage => unlockedImage;
        #endregion Properties
    }
}
