/*
 * Database asset of Shop entries, adding nothing to the generic base.
 */
using UnityEngine;

namespace CryingSuns.Events {
    [CreateAssetMenu(fileName = "_ShopDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Shop Database")]
    public class ShopDatabase : GenericDatabase<Shop> {
    }
}
