using System.Collections.Generic;
using System.IO;
using LitJson;

namespace CryingSuns.Serialization
{
    /// <summary>
    /// Base of a save file's data (run state, save state): its version, the promoters that brought an older file
    /// up to date and the loader that read it, whose errors and condition it gathers, and its JSON form.
    /// </summary>
    public abstract class AbstractSerializableSaveData
    {
        [JsonIgnore]
        public const string VERSION_KEY = "saveVersion";
        [JsonIgnore]
        public const string NO_VERSION = "0.0.0";

        /// <summary>
        /// Serialized by JsonMapper under the name "saveVersion", which is VERSION_KEY, so
        /// LoadVersion reads it back from a written file.
        /// </summary>
        public string saveVersion;

        /// <summary>
        /// May be null: the error, condition and flush members then read only the promoters.
        /// </summary>
        private readonly AbstractSerializableStateLoader loader;
        private readonly List<AbstractSerializableStatePromoter> promoters = new List<AbstractSerializableStatePromoter>();

        protected AbstractSerializableSaveData(string _version, AbstractSerializableStateLoader _loader)
        {
            saveVersion = _version;
            loader = _loader;
        }

        /// <summary>
        /// Name of the file, in the save directory, where FlushErrors writes the errors.
        /// </summary>
        protected abstract string ErrorFileName { get; }

        [JsonIgnore]
        public bool HasErrors
        {
            get
            {
                foreach (AbstractSerializableStatePromoter promoter in promoters)
                {
                    if (promoter.HasErrors)
                    {
                        return true;
                    }
                }
                return loader != null && loader.HasErrors;
            }
        }

        /// <summary>
        /// The errors of the promoters, then of the loader.
        /// </summary>
        [JsonIgnore]
        public List<SerializationErrorEntry> LoggedErrors
        {
            get
            {
                List<SerializationErrorEntry> errors = new List<SerializationErrorEntry>();
                foreach (AbstractSerializableStatePromoter promoter in promoters)
                {
                    errors.AddRange(promoter.loggedErrors);
                }
                if (loader != null)
                {
                    errors.AddRange(loader.loggedErrors);
                }
                return errors;
            }
        }

        /// <summary>
        /// Failed if a promoter or the loader failed, else the loader's condition (Complete once loaded).
        /// </summary>
        [JsonIgnore]
        public SerializableStateCondition Condition
        {
            get
            {
                foreach (AbstractSerializableStatePromoter promoter in promoters)
                {
                    if (promoter.Condition == SerializableStateCondition.Failed)
                    {
                        return SerializableStateCondition.Failed;
                    }
                }
                // Without a loader this is Unknown unless a promoter failed.
                return loader != null ? loader.Condition : SerializableStateCondition.Unknown;
            }
        }

        /// <summary>
        /// The version a save file's data was written with.
        /// </summary>
        public static string LoadVersion(JsonData _data)
        {
            // A missing key, a null value or a non-string value all give NO_VERSION rather than an
            // error.
            if (_data != null && _data.IsObject && _data.ContainsKey(VERSION_KEY) && _data[VERSION_KEY] != null && _data[VERSION_KEY].IsString)
            {
                return (string)_data[VERSION_KEY];
            }
            return NO_VERSION;
        }

        public void AddPromoter(AbstractSerializableStatePromoter _promoter)
        {
            // A promoter added twice is kept once, so its errors are neither reported nor written
            // twice.
            if (!promoters.Contains(_promoter))
            {
                promoters.Add(_promoter);
            }
        }

        /// <summary>
        /// Writes the logged errors to ErrorFileName in _directory, and clears them.
        /// </summary>
        public void FlushErrors(string _directory)
        {
            // Without errors no file is touched; otherwise an existing file of that name is
            // overwritten, not appended to.
            if (!HasErrors)
            {
                return;
            }
            Directory.CreateDirectory(_directory);
            using (StreamWriter writer = new StreamWriter(Path.Combine(_directory, ErrorFileName), false))
            {
                foreach (AbstractSerializableStatePromoter promoter in promoters)
                {
                    // Each FlushErrors clears its errors, so HasErrors is false afterwards, while
                    // Condition keeps reporting Failed.
                    promoter.FlushErrors(writer);
                }
                if (loader != null)
                {
                    loader.FlushErrors(writer);
                }
            }
        }

        public string ToJson()
        {
            return JsonMapper.ToJson(this);
        }
    }
}
