/*
 * Base for loaders. The constructor resets the error state so that Condition starts Empty, ready
 * for FinalizeCondition, and a helper rebuilds a seeded randomizer from its generationCount and
 * seed fields.
 */
using CryingSuns.Tools;
using LitJson;

namespace CryingSuns.Serialization
{
    public abstract class AbstractSerializableStateLoader : AbstractSerializableStateBase
    {
        private const string ATTNAME_GENERATION_COUNT = "generationCount";
        private const string ATTNAME_SEED = "seed";

        protected AbstractSerializableStateLoader()
        {
            Reset();
        }

        protected SerializableSeededRandomizer LoadSerializableSeededRandomizer(JsonData _data)
        {
            // Missing fields read as 0 without logging, because GetInt is used rather than
            // EnsureGetInt.
            SerializableSeededRandomizer randomizer = new SerializableSeededRandomizer
            {
                generationCount = GetInt(_data, ATTNAME_GENERATION_COUNT),
                seed = GetInt(_data, ATTNAME_SEED)
            };

            return randomizer;
        }
    }
}
