/*
 * Checks every save, whatever its version, against the running game version. It logs an
 * IncompatibleLaterVersion error when the save is newer and never changes the data.
 */
using System;
using LitJson;

namespace CryingSuns.Serialization
{
    public class IncompatibleLaterVersionPromoter : AbstractSerializableStatePromoter
    {
        private Version currentVersion;

        /// <summary>
        /// The 0.0.0 range is empty, but MatchesVersion is overridden to accept every version. The
        /// 0.0.0 target also makes CompareTo sort this step before any promoter with a higher
        /// target.
        /// </summary>
        public IncompatibleLaterVersionPromoter(string _currentVersion) : base("0.0.0", "0.0.0")
        {
            currentVersion = new Version(_currentVersion);
        }

        public override JsonData Promote(JsonData _sourceObject)
        {
            string saveVersion = AbstractSerializableSaveData.LoadVersion(_sourceObject);
            var version = new Version(saveVersion);
            // Example: with a runtime of 1.0.5, a 1.1.0 save is logged and a 1.0.5 save is not.
            if (version > currentVersion)
            {
                // ReSharper disable once UseStringInterpolation
                string errorMessage = string.Format(
                    "Your save file version is incompatible with the current version of the game. Please update the game. (Save: {0}, Runtime: {1})",
                    saveVersion, currentVersion);
                LogError(errorMessage, null, SerializationErrorType.IncompatibleLaterVersion);
            }

            return _sourceObject;
        }

        public override bool MatchesVersion(string _version)
        {
            return true;
        }
    }
}
