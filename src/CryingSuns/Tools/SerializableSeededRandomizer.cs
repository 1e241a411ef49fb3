using System;

namespace CryingSuns.Tools
{
    /// <summary>
    /// Save form of a SeededRandomizer: its seed and the number of draws made from it.
    /// </summary>
    [Serializable]
    public class SerializableSeededRandomizer
    {
        public int seed;
        /// <summary>
        /// The number of draws already made; the next draw after loading is number generationCount
        /// + 1.
        /// </summary>
        public int generationCount;

        /// <summary>
        /// A randomizer that goes on with the same sequence, from where the saved one was.
        /// </summary>
        public SeededRandomizer ToSeededRandomizer()
        {
            // A negative saved seed would be replaced by an unpredictable one.
            return new SeededRandomizer(seed, generationCount);
        }
    }
}
