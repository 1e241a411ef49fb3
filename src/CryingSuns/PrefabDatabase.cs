/*
 * Creates instances of prefabs stored as definitions in this database. Each is looked up by key,
 * parented under a given transform and optionally moved to a world position.
 */
using UnityEngine;

namespace CryingSuns {
    [CreateAssetMenu(fileName = "PrefabDatabase.asset", menuName = "Crying Suns/Definitions/Databases/Prefabs Database")]
    public class PrefabDatabase : GenericDatabase<PrefabDefinition> {

        public T Instantiate<T>(string _key, Transform _father) where T : Component {
            // InstantiateIn<T> already returns the component on the clone; GetComponent fetches
            // the same type from it again.
            return this[_key].InstantiateIn<T>(_father).GetComponent<T>();
        }

        public GameObject Instantiate(string _key, Transform _father) {
            return this[_key].InstantiateIn(_father);
        }

        public T Instantiate<T>(string _key, Transform _father, Vector3 _position) where T : Component {
            T output = Instantiate<T>(_key, _father);
            // The position is set in world space, after parenting.
            output.gameObject.transform.position = _position;
            return output;
        }

        public GameObject Instantiate(string _key, Transform _father, Vector3 _position) {
            GameObject output = Instantiate(_key, _father);
            output.transform.position = _position;
            return output;
        }

        public GameObject GetGameObject(string id) {
            return (GetGenericDefinition(id) as PrefabDefinition).Prefab;
        }
    }
}
