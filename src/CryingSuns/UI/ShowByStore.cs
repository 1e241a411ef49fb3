using UnityEngine;

namespace CryingSuns.UI {

    /// <summary>
    /// Simple class that enable or disable the GameObject it is attached to
    /// depending on a store platform choice.
    /// </summary>
    public class ShowByStore : MonoBehaviour {

        /// <summary>
        /// Platform store like Steam, or GOG
        /// </summary>
        [SerializeField] StoreType storeType = StoreType.noStore;


        public enum StoreType {
            steam,
            gog,
            noStore
        }

        /// <summary>
        /// Only gog disables the object; steam and noStore (the default) both leave it active.
        /// </summary>
        void Start() {
            gameObject.SetActive(storeType != StoreType.gog);
        }
    }
}
