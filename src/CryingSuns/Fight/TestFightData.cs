/*
 * Serializable settings for a test fight. It holds a definition, an environment, per-side
 * readiness, per-side squadron count bounds, per-side extra criticals, an enemy cosmetic name and
 * a seed.
 */
using System;
using System.Collections.Generic;

namespace CryingSuns.Fight
{
    [Serializable]
    public struct TestFightData
    {
        public FightDefinition testFightDefinition;
        public EnvironmentType environmentType;

        public bool playerReadyness;
        public bool enemyReadyness;

        public int minSquadronsForPlayer;
        public int maxSquadronsForPlayer;
        public int minSquadronsForEnemy;
        public int maxSquadronsForEnemy;

        public List<CriticalEffectType> extraCriticalsForEnemy;
        public List<CriticalEffectType> extraCriticalsForPlayer;

        public string enemyCosmecticName;

        public int testFightSeed;
    }
}
