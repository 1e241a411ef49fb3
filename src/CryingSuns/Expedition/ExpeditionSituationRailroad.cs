/*
 * Builds the column of situation items shown during an expedition, with the newest at the top.
 * ShowSituation creates and attaches one item for each new non-final situation and remembers it.
 * FullyDisplayLastSituation later fills that item with its results, so it must follow a
 * ShowSituation call.
 */
using UnityEngine;
using CryingSuns.Tools;
using UnityEngine.UI;
using UnityEngine.Assertions;

namespace CryingSuns.Expedition
{
    public class ExpeditionSituationRailroad : MonoBehaviour
    {
        [SerializeField]
        private RectTransform railroadItemsHolder;

        [SerializeField]
        private ExpeditionSituationRailroadItem expeditionSituationRailroadItem;

        private ExpeditionSituation lastShownSituation;
        private ExpeditionSituationRailroadItem lastAddedRailroadItem;

        /// <summary>
        /// Final situations get no item, but they are still remembered, so a later
        /// FullyDisplayLastSituation skips them.
        /// </summary>
        public void ShowSituation(ExpeditionSituation _situation)
        {
            if (lastShownSituation != _situation && _situation.type != ExpeditionSituationType.Final) {
                lastAddedRailroadItem =
                    Instantiate(expeditionSituationRailroadItem, railroadItemsHolder);
                // Sibling index 0 puts the newest item first in the holder.
                lastAddedRailroadItem.transform.SetSiblingIndex(0);
                lastAddedRailroadItem.AttachTo(_situation);

                // Rebuilds the layout at once so the new item's position is right in the same
                // frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
            }else {
                Assert.IsTrue(false,"Trying to show situation twice in the railraod !");
            }
            lastShownSituation = _situation;
        }

        /// <summary>
        /// Fills the item added last, so it applies only to the most recently shown situation.
        /// </summary>
        public void FullyDisplayLastSituation()
        {
            if (lastShownSituation.type != ExpeditionSituationType.Final) {
                lastAddedRailroadItem.FullyFill();
            }
        }
    }
}
