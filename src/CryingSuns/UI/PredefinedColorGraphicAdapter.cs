/*
 * Every LateUpdate copies the serialized predefined color onto this GameObject's Graphic, and the
 * context-menu entry runs that same copy on demand.
 */
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.Tools;
using TMPro;

namespace CryingSuns.UI
{
    [RequireComponent(typeof(Graphic))]
    public class PredefinedColorGraphicAdapter : MonoBehaviour {

        [SerializeField] PredefinedColor color;


        [ContextMenu("Apply Color to Graphic")]
        void LateUpdate() {
            this.GetComponent<Graphic>().color = color;
        }
    }
}
