/*
 * Plain serializable record of an expedition: its type name, a saved randomizer state and the list
 * of modifier names.
 */
using System;
using System.Collections.Generic;
using CryingSuns.Tools;

namespace CryingSuns.Serialization.Expedition
{
    [Serializable]
    public class SerializableExpeditionModel
    {
        public string expeditionType;
        public SerializableSeededRandomizer randomizer;
        public List<string> expeditionModifiers;
    }
}
