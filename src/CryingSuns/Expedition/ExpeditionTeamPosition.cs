/*
 * A value struct of three Vector2 fields: map position, search zone size and team position.
 */
using UnityEngine;
using UnityEngine.Analytics;

namespace CryingSuns.Expedition
{
    public struct ExpeditionTeamPosition
    {
        public Vector2 mapPosition;
        public Vector2 searchZoneSize;
        public Vector2 teamPosition;
    }
}
