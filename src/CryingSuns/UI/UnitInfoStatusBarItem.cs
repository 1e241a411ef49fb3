/*
 * Displays one status icon with an optional caption and an optional color or blink, and records
 * when it was last refreshed. The status bar looks items up by Id and uses that refresh time to
 * decide which items to remove.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CryingSuns.Tools;

namespace CryingSuns.UI {
    public class UnitInfoStatusBarItem : MonoBehaviour {

        [SerializeField] string id;
        [SerializeField] Image iconRenderer;
        [SerializeField] TMP_Text itemText;
        [SerializeField] UIGraphicColorBlink colorBlink;

        float lastRefreshedAt;

        public string Id {
            get {
                return id;
            }
        }

        public float LastRefreshedAt {
            get {
                return lastRefreshedAt;
            }
        }

        public void Refresh(string _id, Sprite _icon, string _text = null, Color? _color = null, bool _blinkIt = false) {
            this.id = _id;
            this.iconRenderer.sprite = _icon;

            if(string.IsNullOrEmpty(_text)) {
                // Without text, the icon takes 24 units with a 4-unit inset from the bottom; with
                // text it shrinks to 16 units with a 12-unit inset, leaving room for the caption.
                this.iconRenderer.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 4, 24);
                itemText.gameObject.SetActive(false);
            } else {
                this.iconRenderer.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 12, 16);
                itemText.gameObject.SetActive(true);
                itemText.text = _text;
            }

            // Without a color, the icon keeps whatever color it had before.
            if (_color.HasValue) {
                this.iconRenderer.color = _color.Value;
                // Blinking starts only while the item is active in the hierarchy. It alternates
                // between the color and the same color at half alpha.
                if (_blinkIt && gameObject.activeInHierarchy) {
                    colorBlink.ChangeColors(_color.Value, _color.Value.EWithAlpha(0.5f));
                    colorBlink.StartBlinking();
                }
            }

            // The bar's sweep compares this time with its last sweep time to decide whether the
            // item survives.
            this.lastRefreshedAt = Time.unscaledTime;
        }
    }
}
