/*
 * Leaves saves below 1.0.3 unchanged but logs a BetaVersionChange error for them, so this
 * promoter's Condition becomes Failed.
 */
using LitJson;
using System;

namespace CryingSuns.Serialization
{
    public class BetaReleasePromoter : AbstractSerializableStatePromoter
    {
        public BetaReleasePromoter() : base("0.0.0", "1.0.3")
        {}

        public override JsonData Promote(JsonData _sourceObject)
        {
            string saveVersion = AbstractSerializableSaveData.LoadVersion(_sourceObject);
            Version version = new Version(saveVersion);
            // Example: a save reporting 1.0.1 is below 1.0.3 and gets logged. The data is returned
            // as it came in either way.
            if (version < targetVersion)
            {
                // ReSharper disable once UseStringInterpolation
                string errorMessage = string.Format("Different Beta versions found (Save: {0}, Runtime: {1})", saveVersion, targetVersion);
                LogError(errorMessage, null, SerializationErrorType.BetaVersionChange);
            }
            return _sourceObject;
        }
    }
}
