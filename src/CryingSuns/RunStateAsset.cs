/*
 * An asset, creatable from the editor menu, that holds a serialized run state and opts out of the
 * database presence test.
 */
using CryingSuns.Serialization;
using UnityEngine;

namespace CryingSuns {
    [CreateAssetMenuAttribute(fileName = "RunStateAsset.asset", menuName = "Crying Suns/RunStateAsset")]
    public class RunStateAsset : GenericDefinition {
        public override bool ShouldTestDatabasePresence => false;
        public SerializableRunState runState;
    }

}
