/*
 * Plain serializable structs for navigation state: the model pairs a current turn counter with a
 * graph, and the graph holds the systems, connections given as from/to integer pairs, and a
 * randomizer state.
 */
using System;
using CryingSuns.Tools;

namespace CryingSuns.Serialization.Navigation
{
    [Serializable]
    public struct SerializableNavigationGraph
    {
        public SerializableNavigationSystem[] systems;

        [Serializable]
        public struct SystemConnection
        {
            public int fromSystem;
            public int toSystem;
        }

        public SystemConnection[] systemConnections;

        public SerializableSeededRandomizer randomizer;
    }

    [Serializable]
    public struct SerializableNavigationModel
    {
        public int currentTurn;

        public SerializableNavigationGraph graph;
    }
}
