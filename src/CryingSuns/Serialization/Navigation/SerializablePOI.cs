/*
 * A flat serializable snapshot of one point of interest, holding data only. It groups a name and
 * descriptions, two separate randomizer states, and the event as an int type, an id and a done
 * flag. It also holds a shop alongside its hasShop flag, expedition data with its own flags, fuel
 * counts and prefab definition ids, plus status flags such as visited, threat state and tutorial
 * lock.
 */
using System;
using CryingSuns.Serialization.Expedition;
using CryingSuns.Serialization.Exploration;
using CryingSuns.Tools;

namespace CryingSuns.Serialization.Navigation
{
    [Serializable]
    public struct SerializablePOI
    {
        public string name;

        public SerializableSeededRandomizer randomizer;

        public SerializableSeededRandomizer foregroundRandomizer;

        public int eventType;

        public string eventId;

        public bool eventWasDone;

        public bool hasShop;

        public SerializableShop shop;

        public int stellarAmbianceDefinitionIndex;

        public string informationDescription;

        public string typeDescription;

        public int category;

        public bool threatIsPresent;

        public bool threatWasOvercome;

        public bool visited;

        public bool lockedForTutorial;

        public int generationStatus;

        public SerializableExpeditionModel expeditionModel;

        public bool expeditionIsDone;

        public bool hasExpedition;

        public int generatedFuel;

        public int fuelGeneratedByUpgrade;

        public string middleObjectPrefabDefId;

        public string middleObjectPrefabDefId2;

        public string foregroundItemPrefabDefId;

        public bool fightDidOccurHere;

        public bool foregroundBattleshipIsDamaged;
    }
}
