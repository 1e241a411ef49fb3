/*
 * Describes one weighted squadron candidate: a Squadrons database key, a weight exposed through
 * IWeighted for random picks, and a wrecked flag. Equality and hashing use the key, weight and
 * flag, and ignore the cached name. GetDefinition resolves the key through GameConfig.
 */
namespace CryingSuns.Fight
{
    using System;

    using CryingSuns.Tools;

    using UnityEngine;

    [Serializable]
    public struct SquadronConfigurationData : IDefinitionSubItem, IWeighted
    {
        [HideInInspector] public string name;

        [GenericDatabaseId(DatabaseType.Squadrons, true)]
        public string squadronKey;
        public float weight;
        public bool isWrecked;
        public float Weight => this.weight;

        /// <summary>
        /// Refreshes name before returning it. On a copy, only the copy's name changes.
        /// </summary>
        public override string ToString()
        {
            this.UpdateName();
            return this.name;
        }

        /// <summary>
        /// A wrecked entry is prefixed with '#', and a positive weight is appended in brackets. For
        /// example, wrecked "key" with weight 1.5 gives "#key[1.5]", while weight 0 leaves out the
        /// bracket.
        /// </summary>
        public void UpdateName()
        {
            this.name = "";
            this.name += (this.isWrecked ? "#" : "");
            this.name += (this.squadronKey);
            if (this.weight > 0)
            {
                this.name += "[" + this.weight + "]";
            }
        }

        public SquadronDefinition GetDefinition(UnityEngine.Object _source = null)
        {
            return GameConfig.GetDefinition<SquadronDefinition>(DatabaseType.Squadrons, this.squadronKey, _source);
        }

        /// <summary>
        /// Uses the same three fields as ==, so entries that differ only in name compare equal and
        /// share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.squadronKey.GetHashCode() ^ this.weight.GetHashCode() ^ this.isWrecked.GetHashCode();
        }

        public static bool operator ==(SquadronConfigurationData a, SquadronConfigurationData b)
        {
            return a.squadronKey == b.squadronKey && a.weight == b.weight && a.isWrecked == b.isWrecked;
        }

        public static bool operator !=(SquadronConfigurationData a, SquadronConfigurationData b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Expects obj to be a SquadronConfigurationData. The cast throws for any other type.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = (SquadronConfigurationData)obj;
            return this == other;
        }

    }
}
