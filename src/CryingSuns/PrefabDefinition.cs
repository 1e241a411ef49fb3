/*
 * Wraps one prefab as a tagged definition and instantiates it under a parent, either as a
 * GameObject or through one of its components.
 */
namespace CryingSuns {
    using UnityEngine;
    using UnityEngine.Assertions;
    using CryingSuns.Tools;

    #region class definition
    [CreateAssetMenu(fileName = "new Prefab Definition", menuName = "Crying Suns/Definitions/Prefab")]
    public class PrefabDefinition : GenericDefinition {

#pragma warning disable 0649
        [SerializeField]
        private GameObject prefab;
#pragma warning restore 0649

        #region interesting stuff

        public GameObject InstantiateIn(Transform _father) {
            // Parents the clone under _father without setting a pose; the other overload places it
            // at an explicit world position and rotation.
            return GameObject.Instantiate(this.Prefab, _father);
        }

        public GameObject InstantiateIn(Transform _father, Vector3 _position, Quaternion _rotation) {
            return GameObject.Instantiate(this.Prefab, _position, _rotation, _father);
        }

        /// <summary>
        /// Instantiates the prefab and gets the specified component in one line. Asserts that the component is not null upon instantiating
        /// </summary>
        /// <returns>The in.</returns>
        /// <param name="_father">Father.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T InstantiateIn<T>(Transform _father) where T : Component {
            // Instantiating a component clones its whole GameObject and returns the matching
            // component on the clone. GetPrefab first asserts that the prefab exists and holds T.
            return GameObject.Instantiate(this.GetPrefab<T>(), _father);
        }

        public T InstantiateIn<T>(Transform _father, Vector3 _position, Quaternion _rotation) where T : Component {
            return GameObject.Instantiate(this.GetPrefab<T>(), _position, _rotation, _father);
        }

        public GameObject Prefab {
            get {
                return this.prefab;
            }
        }

        /// <summary>
        /// Both assertion messages carry the definition id, and the second also carries the full
        /// name of T, to locate the broken asset.
        /// </summary>
        public T GetPrefab<T>() where T : Component {
            Assert.IsNotNull(this.prefab, string.Format("Prefab {0} must not be null", this.Id));
            T prefabComp = this.prefab.GetComponent<T>();
            Assert.IsNotNull(prefabComp, string.Format("Prefab {0} must hold a {1} component", this.Id, typeof(T).FullName));
            return prefabComp;
        }
        #endregion
    }
    #endregion
}
