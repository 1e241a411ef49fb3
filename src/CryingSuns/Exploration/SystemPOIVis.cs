/*
 * Shows a detail panel for one POI with its name, type, imperial name and shop and anomaly
 * markers, tinted by the parent system's alert level. InitFromPoi moves the alert subscription
 * from the previous POI's system to the new one, fills the texts while the panel is hidden, and
 * fades the panel in. It then calls OnAlertChangedCb directly so the colours match the current
 * level without waiting for an event. OnDestroy removes the subscription.
 */
using CryingSuns.Navigation;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Exploration {
    public class SystemPOIVis : MonoBehaviour {
        
        [SerializeField] private UIGroupManager uiGroupManager;
        [SerializeField] private TextMeshProUGUI poiNameText;
        [SerializeField] private TextMeshProUGUI poiImperialNameText;
        [SerializeField] private TextMeshProUGUI poiTypeText;
        [SerializeField] private Image anomalyPresence;
        [SerializeField] private Image stationPresence;
        [SerializeField] private UIGroupManager suspiciousPanel;
        [SerializeField] private UIGroupManager hostilePanel;
        
        /// <summary>
        /// Stays null until the first InitFromPoi. It is kept so that the next init and OnDestroy
        /// can unsubscribe from the same system.
        /// </summary>
        private POI linkedPoi;

        public POI LinkedPoi => linkedPoi;

        
        public void InitFromPoi(POI _poi)
        {
            if (linkedPoi != null)
            {
                linkedPoi.ParentSystem.OnAlertChanged -= OnAlertChangedCb;
            }
            
            linkedPoi = _poi;
            linkedPoi.ParentSystem.OnAlertChanged += OnAlertChangedCb;

            // Hiding instantly before Show restarts the fade-in each time a POI is shown, even if
            // the panel was already visible.
            uiGroupManager.InstantHide();
            poiNameText.text = LinkedPoi.name;
            poiTypeText.text = LinkedPoi.TypeDescription;
            stationPresence.gameObject.SetActive(LinkedPoi.hasShop);
            anomalyPresence.gameObject.SetActive(LinkedPoi.HasExpedition);

            // A null or empty imperial name hides the line. Otherwise the line reads the
            // translated label, a space, then the name.
            string imperialName = linkedPoi.ImperialName;
            if (!string.IsNullOrEmpty(imperialName) )
            {
                poiImperialNameText.gameObject.SetActive(true);
                poiImperialNameText.text = i18n.t("cs.imperialname.label") + " " + imperialName;
            }
            else
            {
                poiImperialNameText.gameObject.SetActive(false);
            }
            
            uiGroupManager.Show(0f, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            // Applies the current alert level immediately, because the event would only fire on
            // the next change.
            OnAlertChangedCb(linkedPoi.ParentSystem);
        }


        /// <summary>
        /// Suspicious shows only the suspicious panel, Hostile shows only the hostile panel, and
        /// any other level hides both. The type text and the first Image found on uiGroupManager or
        /// its children, inactive ones included, take the level's colours.
        /// </summary>
        public void OnAlertChangedCb(NavigationSystem _system)
        {
            
            poiTypeText.color = _system.AlertLevel.GetColor();
            uiGroupManager.GetComponentInChildren<Image>(true).color = _system.AlertLevel.GetDarkColorWithAlpha(0.5f);

            if (_system.AlertLevel == NavigationAlertLevel.Suspicious)
            {
               suspiciousPanel.Show(0f, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
               hostilePanel.Hide(0f, GameConfig.Configuration.TimingsConfiguration.FadeOutDefault);
            } else if ( _system.AlertLevel == NavigationAlertLevel.Hostile)
            {
                suspiciousPanel.Hide(0f, GameConfig.Configuration.TimingsConfiguration.FadeOutDefault);
                hostilePanel.Show(0f, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            }
            else
            {
                suspiciousPanel.Hide(0f, GameConfig.Configuration.TimingsConfiguration.FadeOutDefault);
                hostilePanel.Hide(0f, GameConfig.Configuration.TimingsConfiguration.FadeOutDefault);

            }
      

        }

        private void OnDestroy()
        {
            // The two null checks cover a panel that was never initialised and a POI that has no
            // parent system.
            if (linkedPoi != null && linkedPoi.ParentSystem != null)
            {
                linkedPoi.ParentSystem.OnAlertChanged -= OnAlertChangedCb;
            }
        }
    }
}
