/*
 * Activates an impact effect object and places it at the given position.
 */
using UnityEngine;

namespace CryingSuns.Fight
{
    public class ProjectileImpactViz : MonoBehaviour
    {
        public void Init(Vector3 _position) {
            gameObject.SetActive(true);
            transform.position = _position;
        }
    }
}
