/*
 * Shows or hides the danger, trader and anomaly markers of a system hover panel from counts and
 * flags passed in by the caller. Each Update method acts on its own and can be called in any
 * order.
 */
using CryingSuns;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using TMPro;

namespace CryingSuns.Navigation
{
    public class SystemSpecialsOnHoverPanel : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI shipCounter;

        [SerializeField]
        private GameObject danger;
        
        [SerializeField]
        private GameObject anomaly;
        
        [SerializeField]
        private GameObject trader;

        [SerializeField]
        private UITranslate localizedText;

        /// <summary>
        /// A count of zero or less hides the danger marker and leaves the old counter text as it
        /// was. A positive count writes the number, passes it to the localized text refresh and
        /// shows the marker.
        /// </summary>
        public void UpdateShipCounter(int _numberOfShips)
        {
            if (_numberOfShips > 0)
            {
                shipCounter.text = _numberOfShips.ToString();
                localizedText.Refresh(_numberOfShips);

                danger.SetActive(true);
            }
            else
            {
                danger.SetActive(false);
            }
        }
        
        public void UpdateTrader(bool _hasShop)
        {
            if (_hasShop)
            {
                trader.SetActive(true);
            }
            else
            {
                trader.SetActive(false);
            }
        }
        
        public void UpdateAnomaly(bool _hasAnomaly)
        {
            if (_hasAnomaly)
            {
                anomaly.SetActive(true);
            }
            else
            {
                anomaly.SetActive(false);
            }
        }
    }
}
