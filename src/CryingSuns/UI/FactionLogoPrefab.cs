/*
 * Exposes the logo Image assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    public class FactionLogoPrefab : MonoBehaviour
    {
        [SerializeField]
        private Image logoImage;

        public Image LogoImage => logoImage;
    }
}
