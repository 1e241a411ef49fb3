/*
 * Keeps a row of status icons, one per string id, under a holder transform. UpdateItem refreshes
 * the item with that id or creates one from the prefab. DeleteNotUpdatedSincePreviousDelete acts
 * as a sweep: it destroys items not refreshed since the previous sweep, so callers refresh every
 * active status between sweeps.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.UI {
    public class UnitInfoStatusBar: MonoBehaviour {

        [SerializeField] Transform itemsHolder;
        [SerializeField] UnitInfoStatusBarItem itemPrefab;

        float lastCleansedAt = 0;


        public UnitInfoStatusBarItem UpdateItem(string _id, Sprite _icon, string _text = null, Color? _color = null, bool _blink = false) {
            var item = this.GetItem(_id);
            if (item == null) {
                item = Instantiate(itemPrefab, itemsHolder);
            }
            item.Refresh(_id, _icon, _text , _color, _blink);
            return item;
        }


        public UnitInfoStatusBarItem GetItem(string _id) {
            UnitInfoStatusBarItem result = null;
            // Linear search of the holder's children; the first child with a matching id wins.
            foreach (Transform child in itemsHolder) {
                var item = child.GetComponent<UnitInfoStatusBarItem>();
                if (item != null && item.Id == _id) {
                    result = item;
                    break;
                }
            }
            return result;
        }


        public void RemoveItem(string _id) {
            var item = this.GetItem(_id);
            if (item != null) {
                Destroy(item.gameObject);
            }
        }


        /// <summary>
        /// Example: the previous sweep ran at t = 10. An item refreshed at t = 12 survives this
        /// sweep at t = 15, while one last refreshed at t = 8 is destroyed. The mark then moves to
        /// 15.
        /// </summary>
        public void DeleteNotUpdatedSincePreviousDelete() {
            for (int i = itemsHolder.childCount - 1; i >= 0; --i) {
                var item = itemsHolder.GetChild(i).GetComponent<UnitInfoStatusBarItem>();
                if(item != null && item.LastRefreshedAt < lastCleansedAt) {
                    Destroy(item.gameObject);
                }
            }
            // Unscaled time keeps the comparison working while the game is paused.
            lastCleansedAt = Time.unscaledTime;
        }


        /// <summary>
        /// Leaving the screen also runs a sweep, which removes stale items and moves the mark.
        /// </summary>
        void OnDisable() {
            this.DeleteNotUpdatedSincePreviousDelete();
        }
    }
}
