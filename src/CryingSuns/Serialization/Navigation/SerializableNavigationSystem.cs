/*
 * Serializable snapshot of one navigation system: its position, names, points of interest, alert
 * and visit bookkeeping, and three saved randomizer states. Several statuses are stored as plain
 * ints.
 */
using CryingSuns.Tools;
using CryingSuns.Serialization.Exploration;

namespace CryingSuns.Serialization.Navigation
{
    [System.Serializable]
    public class SerializableNavigationSystem
    {
        /// <summary>
        /// A plain float pair stores the position in place of a Vector2. The implicit conversions
        /// let code assign a Vector2 to it and read it back as one without casts.
        /// </summary>
        [System.Serializable]
        public struct Position
        {
            public float x;
            public float y;

            public static Position zero
            {
                get { return new Position { x = 0, y = 0 }; }
            }

            public static implicit operator Position(UnityEngine.Vector2 _v)
            {
                return new Position { x = _v.x, y = _v.y };
            }

            public static implicit operator UnityEngine.Vector2(Position _p)
            {
                return new UnityEngine.Vector2(_p.x, _p.y);
            }
        }

        public Position normalizedPosition;
        public string name;
        public string systemAmbianceDefinitionId;
        public SerializablePOI[] pointsOfInterest;
        public int threatCountAtCreation;
        public bool hiddenForTutorial;
        public int elapsedTurnSinceAlertChange;
        public bool hostileFightCompleted;
        public int alertLevel;
        public int generationStatus;
        public SerializableSeededRandomizer randomizer;
        public SerializableSeededRandomizer systemVisualizationRandomizer;
        public SerializableSeededRandomizer localNavigationSystemVisualizationRandomizer;
        public int type;
        public bool isVisited;
        public int visibility;
    }
}
