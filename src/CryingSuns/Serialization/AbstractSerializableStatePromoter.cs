/*
 * Base for save migration steps, each of which moves a JSON save from a version range up to one
 * target version. MatchesVersion selects the step, Promote transforms the data, SetToMaxVersion
 * stamps the result and CompareTo orders steps by target version.
 */
using LitJson;
using System;

namespace CryingSuns.Serialization
{
    public abstract class AbstractSerializableStatePromoter : AbstractSerializableStateBase, IComparable<AbstractSerializableStatePromoter>
    {
        public readonly Version minUpgradableVersion;

        public readonly Version targetVersion;

        // Promote source to the target version
        public abstract JsonData Promote(JsonData _sourceObject);

        protected AbstractSerializableStatePromoter(string _minUpgradableVersion, string _targetVersion)
        {
            Reset();
            minUpgradableVersion = new Version(_minUpgradableVersion);
            targetVersion = new Version(_targetVersion);
        }

        public virtual bool MatchesVersion(string _version)
        {
            Version version = new Version(_version);
            // The range is half-open: with min 1.0.3 and target 1.0.4, "1.0.3" matches but "1.0.4"
            // does not. System.Version ranks a missing component below zero, so "1.0" is below
            // "1.0.0".
            return version >= minUpgradableVersion && version < targetVersion;
        }

        protected void SetToMaxVersion(JsonData _sourceObject)
        {
            _sourceObject["saveVersion"] = targetVersion.ToString();
        }

        public int CompareTo(AbstractSerializableStatePromoter _other)
        {
            return targetVersion.CompareTo(_other.targetVersion);
        }
    }
}
