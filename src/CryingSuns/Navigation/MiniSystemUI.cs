/*
 * Shows one navigation system as a small map marker. Its main image is chosen by the system's type
 * and visibility and tinted by alert level, with optional badges for threats, points of interest,
 * expeditions, shops, quests and pending alert changes. InitSystem binds the marker to a
 * NavigationSystem and subscribes to six of its change events. Every event ends in RefreshVisuals,
 * which rebuilds the whole marker from the model rather than patching only the changed part. The
 * subscriptions are removed when another system is bound and when the object is destroyed.
 */
using CryingSuns.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Navigation
{
    public class MiniSystemUI : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// Set by RefreshVisuals and copied to the CanvasGroup: 0.8 for a distant system that is
        /// not the exit, 1 otherwise.
        /// </summary>
        public float PlainAlpha { get; private set; }

        #endregion Properties

        #region Serialize

        [SerializeField] private TMP_Text POICountText = null;
        [SerializeField] private Image systemAlertNeutralKnownImage = null;
        [SerializeField] private Image systemAlertNeutralScoutedImage = null;
        [SerializeField] private TMP_Text systemAlertNeutralScoutedIndicator = null;
        [SerializeField] private Image systemAlertNeutralUnknownImage = null;
        [SerializeField] private Image systemEntryImage = null;
        [SerializeField] private Image systemExitImage = null;
        [SerializeField] private Image systemAlertWarning = null;
        [SerializeField] private Image ShopIcon = null;
        [SerializeField] private Image expeditionIcon = null;
        [SerializeField] private GameObject possibleThreatHolder = null;
        [SerializeField] private GameObject questIndicator = null;
        [SerializeField] private TMP_Text possibleThreatAmountText = null;
        [SerializeField] private TMP_Text systemName = null;
        [SerializeField] private TMP_Text debugText = null;

        #endregion Serialize

        /// <summary>
        /// Null until InitSystem runs. RefreshVisuals and every Refresh helper read it without a
        /// null check, so InitSystem must be called first.
        /// </summary>
        NavigationSystem linkedSystem;

        #region Controller

        public void InitSystem(NavigationSystem _system)
        {
            // Unhooking the previous system first means a reused marker stops reacting to the old
            // system. It also means calling InitSystem twice on one system does not add its
            // handlers twice.
            this.DisconnectListeners();
            this.linkedSystem = _system;
            // Refreshing before connecting draws the current state at once, instead of waiting for
            // the first change event.
            this.RefreshVisuals();
            this.ConnectListeners();
        }

        private void ConnectListeners()
        {
            this.linkedSystem.OnThreatCountChanged += OnThreatCountChangedCb;

            this.linkedSystem.OnHasExpeditionChanged += OnHasExpeditionChangedCb;


            this.linkedSystem.OnStateChanged += OnAlertChangedCb;

            this.linkedSystem.OnVisibilityChanged += OnVisibilityChangedCb;

            this.linkedSystem.OnTurnChanged += OnTurnChangedCb;

            this.linkedSystem.OnDistFromPlayerChanged += OnDistFromPlayerChangedCb;
        }

        /// <summary>
        /// Must remove exactly the six handlers that ConnectListeners adds. A handler left out here
        /// would keep the old system calling into this marker after a rebind or destroy.
        /// </summary>
        private void DisconnectListeners()
        {
            if (this.linkedSystem != null)
            {
                this.linkedSystem.OnThreatCountChanged -= OnThreatCountChangedCb;

                this.linkedSystem.OnHasExpeditionChanged -= OnHasExpeditionChangedCb;

                this.linkedSystem.OnStateChanged -= OnAlertChangedCb;

                this.linkedSystem.OnVisibilityChanged -= OnVisibilityChangedCb;

                this.linkedSystem.OnTurnChanged -= OnTurnChangedCb;

                this.linkedSystem.OnDistFromPlayerChanged -= OnDistFromPlayerChangedCb;
            }
        }

        #endregion Controller

        #region Callbacks

        /// <summary>
        /// Several callbacks store the system passed by the event as linkedSystem before redrawing,
        /// so the marker draws from the object the event reports.
        /// </summary>
        void OnDistFromPlayerChangedCb(NavigationSystem _system)
        {
            this.linkedSystem = _system;
            this.RefreshVisuals();
        }

        void OnTurnChangedCb(NavigationSystem _system)
        {
            this.RefreshVisuals();
        }

        void OnVisibilityChangedCb(NavigationSystem _system)
        {
            this.linkedSystem = _system;
            this.RefreshVisuals();
        }

        /// <summary>
        /// The alert event passes a ModelState instead of the system, so linkedSystem is left as it
        /// is and only the drawing is redone.
        /// </summary>
        void OnAlertChangedCb(ModelState<NavigationAlertLevel> _system, NavigationAlertLevel _before, NavigationAlertLevel _after)
        {
           this.RefreshVisuals();
        }

        void OnHasExpeditionChangedCb(NavigationSystem _system)
        {
            this.linkedSystem = _system;
            this.RefreshVisuals();
        }

        void OnThreatCountChangedCb(NavigationSystem _system)
        {
            this.linkedSystem = _system;
            this.RefreshVisuals();
        }

        #endregion Callbacks

        #region Base Methods

        void OnDestroy()
        {
            this.DisconnectListeners();
        }

        #endregion Base Methods

        public void RefreshVisuals()
        {
            // A distant system is dimmed and shows no name. The exit is the exception and stays
            // fully opaque and named even when distant.
            if ((this.linkedSystem.Visibility == SystemVisibilityType.Distant) && (this.linkedSystem.Type != SystemType.Exit))
            {
                this.PlainAlpha = 0.8f;

                this.systemName.text = "";
            }
            else
            {
                this.PlainAlpha = 1;

                this.systemName.text = this.linkedSystem.VisibleName;
            }

            // The CanvasGroup is fetched on every refresh, so the marker's object must carry one
            // or setting alpha fails.
            this.GetComponent<CanvasGroup>().alpha = this.PlainAlpha;

            // Grid coordinates are written only in debug builds. The label is also hidden in
            // record mode.
            if (Debug.isDebugBuild)
            {
                this.debugText.text = this.linkedSystem.MapGridX + "-" + this.linkedSystem.MapGridY;
            }
            this.debugText.gameObject.SetActive(Debug.isDebugBuild && !GameConfig.Configuration.RecordMode);

            this.RefreshMainImage();
            this.RefreshThreatCount();
            this.RefreshPoiCount();
            this.RefreshExpeditionFeedback();
            this.RefreshShopFeedback();
            this.RefreshAlertWarning();
            this.RefreshQuestIndicator();
        }

        private void RefreshAlertWarning()
        {
            this.systemAlertWarning.gameObject.SetActive(this.linkedSystem.AlertWillChange);
        }

        /// <summary>
        /// Entry and exit systems each show their own image and hide the rest. Entry is tinted with
        /// the alert colour, while exit keeps its set colour. Any other type shows whichever of the
        /// scouted, known or hidden images matches its visibility, and all three get the alert
        /// colour.
        /// </summary>
        private void RefreshMainImage()
        {
            if (this.linkedSystem.Type == SystemType.Enter)
            {
                this.systemEntryImage.gameObject.SetActive(true);
                this.systemEntryImage.color = this.linkedSystem.AlertLevel.GetColor();
                this.systemExitImage.gameObject.SetActive(false);
                this.systemAlertNeutralKnownImage.gameObject.SetActive(false);
                this.systemAlertNeutralScoutedImage.gameObject.SetActive(false);
                this.systemAlertNeutralUnknownImage.gameObject.SetActive(false);
            }
            else if (this.linkedSystem.Type == SystemType.Exit)
            {
                this.systemExitImage.gameObject.SetActive(true);
                this.systemEntryImage.gameObject.SetActive(false);
                this.systemAlertNeutralKnownImage.gameObject.SetActive(false);
                this.systemAlertNeutralScoutedImage.gameObject.SetActive(false);
                this.systemAlertNeutralUnknownImage.gameObject.SetActive(false);
            }
            else
            {
                this.systemExitImage.gameObject.SetActive(false);
                this.systemEntryImage.gameObject.SetActive(false);
                this.systemAlertNeutralScoutedImage.gameObject.SetActive(this.linkedSystem.Visibility == SystemVisibilityType.Distant);
                this.systemAlertNeutralScoutedImage.color = this.linkedSystem.AlertLevel.GetColor();
                // The scouted indicator text gets a darkened alert colour, while
                // ChangeIndicatorTextColor gives its underlay the plain alert colour.
                this.systemAlertNeutralScoutedIndicator.color = this.linkedSystem.AlertLevel.GetColor().EDarken(0.9f, -1);
                this.ChangeIndicatorTextColor(this.linkedSystem.AlertLevel.GetColor());
                this.systemAlertNeutralKnownImage.gameObject.SetActive(this.linkedSystem.Visibility == SystemVisibilityType.Known);
                this.systemAlertNeutralKnownImage.color = this.linkedSystem.AlertLevel.GetColor();
                this.systemAlertNeutralUnknownImage.gameObject.SetActive(this.linkedSystem.Visibility == SystemVisibilityType.Hidden);
                this.systemAlertNeutralUnknownImage.color = this.linkedSystem.AlertLevel.GetColor();
            }

        }

        private void ChangeIndicatorTextColor(Color _color)
        {
            // The underlay lives on the font material, so it is set through TextMeshPro's shader
            // property ID. The mesh is then rebuilt at once so the new colour shows.
            this.systemAlertNeutralScoutedIndicator.fontMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, _color);
            this.systemAlertNeutralScoutedIndicator.ForceMeshUpdate();
        }

        private void RefreshThreatCount()
        {
            // The badge shows only when some threats are visible, but the number written is the
            // full ThreatCount.
            if (this.linkedSystem.VisibleThreatCount > 0)
            {
                this.possibleThreatHolder.SetActive(true);
                this.possibleThreatAmountText.text = this.linkedSystem.ThreatCount.ToString();
            }
            else
            {
                this.possibleThreatHolder.SetActive(false);
            }
        }

        private void RefreshQuestIndicator()
        {
            this.questIndicator.SetActive(linkedSystem.HasVisibleQuest);
        }

        private void RefreshPoiCount()
        {
            // The badge that gets toggled is the text's parent object, so the count text must sit
            // directly under it.
            var POICountHolder = this.POICountText.transform.parent.gameObject;

            if (this.linkedSystem.HasVisiblePOICount)
            {
                POICountHolder.SetActive(true);
                this.POICountText.text = this.linkedSystem.POICount.ToString();
            }
            else
            {
                POICountHolder.SetActive(false);
            }
        }

        private void RefreshExpeditionFeedback()
        {
            this.expeditionIcon.gameObject.SetActive(this.linkedSystem.HasVisibleExpedition);
        }

        private void RefreshShopFeedback()
        {
            this.ShopIcon.gameObject.SetActive(this.linkedSystem.HasVisibleShop);
        }


    }
}
