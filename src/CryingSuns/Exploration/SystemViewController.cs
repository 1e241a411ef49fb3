/*
 * Drives the exploration system view by deciding which panels are visible: the POI info, refuel,
 * shop or expedition actions, local navigation map, upgrade button, battleship dock and anomaly
 * indicator. A set of flags (UserCanAct, NavigationPoiButtonsDisplayed, SelectingDropable,
 * shopIsShown, upgradeIsShown) feeds RefreshSystemView, which recomputes every panel from scratch.
 * The property setters refresh only when their value actually changes. Init must run first,
 * because it binds the FSM listener the other methods call into. Event dialogs start in
 * StartOrResumeEventDialog and end through OnDialogCompletedCb, FinalizeDialog and an end-of-frame
 * coroutine that calls the listener's EndingEvent. Overflowing battleship props force either the
 * shop's sell panel or the drop panel.
 */
using CryingSuns.Dialogs;
using CryingSuns.UI;
using CryingSuns.UITools;
using CryingSuns.Exploration;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using CryingSuns.Navigation;
using TMPro;
using CryingSuns.Space;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Analytics;
using System;
using CryingSuns.Events;
using CryingSuns.Tools;
using UnityEngine.UI;
using CryingSuns.PlayerStatus;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

namespace CryingSuns.Exploration
{
    public class SystemViewController : MonoBehaviour
    {

        /// <summary>
        /// Panel for choosing props to drop. Init subscribes to its UIGroupManager's showing and
        /// hiding events, and those events set SelectingDropable.
        /// </summary>
        [SerializeField] ItemSelectionPanel itemSelectionPanel;
        /// <summary>
        /// Shown or hidden by RefreshActionsPanelState. Its current state decides whether the shop
        /// show or hide sound is played.
        /// </summary>
        [SerializeField] UIGroupManager poiActionbuttons;
        [SerializeField] ShopPreviewUI shopPanel;
        [SerializeField] Transform expeditionPanel;
        [SerializeField] UIGroupManager poiNavigationPanel;
        [SerializeField] Transform poiNavigationButtonsHolder;
        [SerializeField] TMP_Text sectorName;
        [SerializeField] TMP_Text systemName;

        [SerializeField]
        RefuellingPanel RefuelPanel;

        [SerializeField] 
        SystemPOIVis systemPOIViz;

        /// <summary>
        /// Root group of the whole system UI. While it is hidden or hiding, the basic info, refuel
        /// panel, action buttons and upgrade button stay hidden.
        /// </summary>
        [SerializeField]
        private UIGroupManager allUIGroup;
        [SerializeField]
        private ExpeditionInfo expeditionInfo;

        [SerializeField] ShopUI shopUI;

        /// <summary>
        /// Assigned by Init. The anomaly refresh reads its CurrentStateStr, and ShowSystemUI and
        /// ReturnToNavigationFSM send events to its FiniteStateMachine.
        /// </summary>
        public SystemViewFsmListener explorationControllerBehaviour;

        [SerializeField] private UIGroupManager upgradeButton;

        /// <summary>
        /// Raised from OnUIShown when allUIGroup finishes showing. OnUIShown unsubscribes itself,
        /// so each ShowSystemUI call raises this at most once.
        /// </summary>
        public event UnityAction OnSystemViewShown;
        public event UnityAction OnSystemViewHidden;

        private bool allowHoverOnHero = false;
        /// <summary>
        /// The setter always asks CommandCenterController (when one exists) to re-evaluate officer
        /// hover, even if the value did not change.
        /// </summary>
        public bool AllowHoverOnHero {
            get { return allowHoverOnHero; }
            set {
                allowHoverOnHero = value;
                if (CommandCenterController.Instance != null)
                    CommandCenterController.Instance.RefreshOfficerHoverActivation();
            }
        }
        DialogChoiceController dialogController;
        /// <summary>
        /// Found with FindObjectOfType on first access and then cached. OnDialogCompletedCb reads
        /// the backing field directly, so it relies on this getter having run first, as
        /// StartOrResumeEventDialog does.
        /// </summary>
        public DialogChoiceController DialogController {
            get {
                if (dialogController == null)
                    dialogController = FindObjectOfType<DialogChoiceController>();
                return dialogController;
            }
        }

        [SerializeField] DebugEventSelector debugEventSelector;
        public DebugEventSelector DebugEventSelector {
            get { return debugEventSelector; }
        }
        [SerializeField] SystemViz systemNavigationViz;

        CinemaMode cinemaModeController;
        /// <summary>
        /// Looked up lazily and cached in the same way as DialogController.
        /// </summary>
        public CinemaMode CinemaModeController{
            get {
                if (cinemaModeController == null)
                    cinemaModeController = FindObjectOfType<CinemaMode>();
                return cinemaModeController;
            }
        }

        bool userCanAct;
        /// <summary>
        /// The setter refreshes the whole view only on an actual change, so assigning the same
        /// value does nothing.
        /// </summary>
        public bool UserCanAct {
            get {
                return userCanAct;
            }
            set {
                if (userCanAct != value) {
                    userCanAct = value;
                    RefreshSystemView();
                }
            }
        }
        
        bool navigationPoiButtonsDisplayed = false;
        /// <summary>
        /// True while the local POI navigation map is open. Almost every panel checks it and stays
        /// hidden meanwhile.
        /// </summary>
        public bool NavigationPoiButtonsDisplayed {
            get {
                return navigationPoiButtonsDisplayed;
            }
            set {
                if (navigationPoiButtonsDisplayed != value) {
                    navigationPoiButtonsDisplayed = value;
                    RefreshSystemView();
                }
            }
        }
        
        bool selectingDropable = false;
        /// <summary>
        /// True while the drop selection panel is open. It feeds ShopOrDropLock and hides the
        /// refuel, action and navigation panels.
        /// </summary>
        private bool SelectingDropable {
            get {
                return selectingDropable;
            }
            set {
                if (selectingDropable != value) {
                    selectingDropable = value;
                    RefreshSystemView();
                }
            }
        }

        /// <summary>
        /// Read only when the navigation map closes: while it is set, the command center is not
        /// lightened again.
        /// </summary>
        public bool EventInProgress { get; set; }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads (shop shown and a prop overflowing) or
        /// drop selection active. Example: shop closed and SelectingDropable true gives true.
        /// </summary>
        public bool ShopOrDropLock { get { return shopIsShown && GameState.PlayerState.Battleship.HasOverflowingProp() || SelectingDropable; } }

        /// <summary>
        /// True only when the map was closed with the cancel button. The map's hide callback then
        /// re-enables hero hover.
        /// </summary>
        bool localNavigationCloseWithExitButton = false;
        bool upgradeIsShown=false;
        bool shopIsShown = false;

        StellarSystemController systemController;
        /// <summary>
        /// Lazily found and cached. It is used to refresh the sun when an event dialog starts.
        /// </summary>
        private StellarSystemController SystemController
        {
            get {
                if (systemController == null)
                    systemController = FindObjectOfType<StellarSystemController>();
                return systemController;
            }
        }

        /// <summary>
        /// Subscribes to upgrade levels and to the drop panel's show and hide events, then resets
        /// the view flags.
        /// </summary>
        public void Init(SystemViewFsmListener _explorationController) {
            GameState.PlayerState.Battleship.UpgradeModel.OnLevelUpgraded += OnLevelUpgradedCb;
            explorationControllerBehaviour = _explorationController;

            itemSelectionPanel.GetComponent<UIGroupManager>().OnGroupHiding += OnDropableSelectionExitedCb;
            itemSelectionPanel.GetComponent<UIGroupManager>().OnGroupShowing += OnDropableSelectionEnteredCb;

            if (GameState.PlayerState.CurrentPOIInitialized)
                RebuildPOIActionsButtons();

            systemNavigationViz.Init(GameState.PlayerState.CurrentSystem);
            if (systemNavigationViz != null){
                // Removing the handler before adding it keeps repeated Init calls from subscribing
                // twice.
                systemNavigationViz.OnPoiClicked -= OnSystemNavigationPoiClickedCb;
                systemNavigationViz.OnPoiClicked += OnSystemNavigationPoiClickedCb;
            }
                
            // Setting UserCanAct to false refreshes only if it was true. The shop and upgrade
            // flags are then cleared without a refresh, and the next refresh picks them up.
            UserCanAct = false;
            upgradeIsShown = false;
            shopIsShown = false;

            DebugShortcuts.InitDebug();
        }
        /// <summary>
        /// Closes the map (which triggers a refresh) before asking the FSM listener to move to the
        /// clicked POI.
        /// </summary>
        public void OnSystemNavigationPoiClickedCb(POI _poi)
        {
            NavigationPoiButtonsDisplayed = false;
            explorationControllerBehaviour.TryMoveBetweenPOI(_poi, true);
        }

        /// <summary>
        /// The battleship check guards the unsubscribe, because the game state may no longer hold a
        /// battleship at teardown.
        /// </summary>
        protected void OnDestroy() {
            if(GameState.HasBattleship)
                GameState.PlayerState.Battleship.UpgradeModel.OnLevelUpgraded -= OnLevelUpgradedCb;

            itemSelectionPanel.GetComponent<UIGroupManager>().OnGroupHiding -= OnDropableSelectionExitedCb;
            itemSelectionPanel.GetComponent<UIGroupManager>().OnGroupShowing -= OnDropableSelectionEnteredCb;
            if (systemNavigationViz != null)
                systemNavigationViz.OnPoiClicked -= OnSystemNavigationPoiClickedCb;
        }

        public void SetupViewFromCurrentPoi()
        {
            // Null when the current POI is not initialized. In that case the POI visual and the
            // refuel panel are initialized with null.
            POI currentPOI = GameState.PlayerState.CurrentPOIInitialized ? GameState.PlayerState.CurrentPOI : null;

            systemPOIViz.InitFromPoi(currentPOI);
            RefuelPanel.Init(currentPOI);

            systemNavigationViz.RefreshPois();
            RebuildPOIActionsButtons();
        }

        /// <summary>
        /// Called by every flag setter and toggle. Each Refresh step evaluates its own visibility
        /// condition from the shared flags.
        /// </summary>
        public void RefreshSystemView()
        {
            RefreshBasicInfoState();
            RefreshRefuelPanelState();
            RefreshActionsPanelState();
            RefreshPOINavigationPanelState();
            RefreshPOINavigationButtonsState();
            RefreshUpgradeButton();
            RefreshBattleshipStateUi();
            RefreshAnomalyIndicator();
        }

        void RefreshBattleshipStateUi() {
            // The dock shows only when the player can act and there is no dialog, navigation map
            // or shop. The upgrade view does not hide it.
            bool show = UserCanAct && !DialogController.DialogIsActive && !NavigationPoiButtonsDisplayed && !shopIsShown;
            if(CommandCenterView.Instance != null && CommandCenterView.Instance.PlayerBattleshipStateUI != null) {
                CommandCenterView.Instance.PlayerBattleshipStateUI.SetDockVisibility(show);
                CommandCenterController.Instance.RefreshPlayerBattleshipStateUIAndResources();
            }
                
        }

        void RefreshUpgradeButton()
        {
            // Inside story premises the button stays hidden unless the game is in confined mode.
            // Example: in premises and not confined gives hidden.
            bool show = UserCanAct
            && !allUIGroup.IsHiddenOrHidding
            && !DialogController.DialogIsActive
            && !NavigationPoiButtonsDisplayed
            && !shopIsShown
            && (!GameState.CurrentSaveState.StoryProgression.IsInStoryPremises || RootScene.GameInConfinedMode);

            if (show) upgradeButton.Show();
            else upgradeButton.Hide(0);
        }

        private void RefreshBasicInfoState()
        {
            bool show = UserCanAct 
            && !allUIGroup.IsHiddenOrHidding 
            && !DialogController.DialogIsActive
            && !NavigationPoiButtonsDisplayed 
            && !upgradeIsShown
            && !shopIsShown;

            // Fade-in and fade-out durations come from the configured default timings.
            if (show) systemPOIViz.GetComponent<UIGroupManager>().Show(0, GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            else systemPOIViz.GetComponent<UIGroupManager>().Hide(0, GameConfig.Configuration.TimingsConfiguration.FadeOutDefault);
        }

        private void RefreshRefuelPanelState()
        {
            // Checking currentPOI against null short-circuits the condition before CanGenerateFuel
            // is read.
            POI currentPOI = GameState.PlayerState.CurrentPOIInitialized ? GameState.PlayerState.CurrentPOI : null;
            bool show = UserCanAct 
            && !allUIGroup.IsHiddenOrHidding // fix for showing refuel panel before main ui
            && !NavigationPoiButtonsDisplayed 
            && !SelectingDropable 
            && currentPOI != null
            && currentPOI.CanGenerateFuel
            && !upgradeIsShown
            && !shopIsShown
            && GameState.PlayerState.CurrentPOI.AlertLevel != NavigationAlertLevel.Hostile;

            if (show)
            {
                // RefreshState(false) runs before Show, whereas StartOrResumeEventDialog calls
                // RefreshState(true).
                RefuelPanel.RefreshState(false);
                RefuelPanel.Show();
            }
            else
            {
                RefuelPanel.Hide();
            }
        }

        private void RefreshActionsPanelState()
        {
            // CurrentPOIInitialized comes before the alert-level check, so an uninitialized POI
            // short-circuits before its fields are read.
            bool baseCondition = UserCanAct
            && !allUIGroup.IsHiddenOrHidding // fix for showing action buttons before main ui
            && !NavigationPoiButtonsDisplayed 
            && !SelectingDropable
            && !upgradeIsShown
            && !shopIsShown
            && GameState.PlayerState.CurrentPOIInitialized
            && GameState.PlayerState.CurrentPOI.AlertLevel != NavigationAlertLevel.Hostile;

            // Beyond the base condition, the POI must offer a shop or an expedition.
            bool show = baseCondition
            && (GameState.PlayerState.CurrentPOI.hasShop || GameState.PlayerState.CurrentPOI.HasExpedition);

            if (show)
            {

                // The shop sound plays only on the transition from fully hidden, so repeated
                // refreshes do not replay it.
                if (GameState.PlayerState.CurrentPOI.hasShop && poiActionbuttons.State == UIGroupManagerState.hidden) {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ShopShow, null);
                }

                poiActionbuttons.Show();
            }
            else
            {
                // Mirrors the show case: the hide sound plays only when the group was fully shown.
                // The POI is checked again here because baseCondition may have failed on that
                // check.
                if (GameState.PlayerState.CurrentPOIInitialized && GameState.PlayerState.CurrentPOI.hasShop && poiActionbuttons.State == UIGroupManagerState.shown) {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.ShopHide, null);
                }

                poiActionbuttons.Hide(0);
            }
        }

        private void RefreshPOINavigationPanelState()
        {
            // Entry and exit systems never offer local POI navigation, and hostile POIs hide it as
            // well.
            bool show = UserCanAct 
            && !SelectingDropable
            && !upgradeIsShown
            && !shopIsShown
            && !NavigationPoiButtonsDisplayed
            && GameState.PlayerState.CurrentSystem.Type != SystemType.Enter
            && GameState.PlayerState.CurrentSystem.Type != SystemType.Exit
            && GameState.PlayerState.CurrentPOI.AlertLevel != NavigationAlertLevel.Hostile;


            if (show) poiNavigationPanel.Show();
            else poiNavigationPanel.Hide(0);

        }

        private void RefreshAnomalyIndicator()
        {
            // Unlike the other panels, this ignores UserCanAct. It compares FSM state names as
            // strings and applies only while the main scene is Exploration.
            bool show = !NavigationPoiButtonsDisplayed
            && !upgradeIsShown
            && !shopIsShown
            && explorationControllerBehaviour.CurrentStateStr != "TransitingBetweenPOI" 
            && explorationControllerBehaviour.CurrentStateStr != "Hidden" 
            && explorationControllerBehaviour.CurrentStateStr != "StartExpedition"
            && GameState.MainScene == SceneName.Exploration;

            // Without a CommandCenterView, the indicator is left unchanged.
            if(CommandCenterView.Instance != null)
                CommandCenterView.Instance.RefreshAnomalyIndicator(show);
        }

        private void RefreshPOINavigationButtonsState()
        {
            // Opening the map disables hero hover, refreshes the POIs, darkens the command center,
            // shows the map and fills the sector and system labels.
            if (NavigationPoiButtonsDisplayed)
            {

                AllowHoverOnHero = false;

                systemNavigationViz.RefreshPois();

                CommandCenterView.Instance.DarkenCommandCenter(null);

                systemNavigationViz.Show();

                // Placeholder arguments alternate key and value: SECTOR_INDEX with the current
                // sector number, then SECTOR_MAX with the configured maximum.
                sectorName.text = i18n.t("cs.exploration.nextSectorOverlay.label", new string[] { "SECTOR_INDEX", GameState.CurrentRunState.SectorNumber.ToString(), "SECTOR_MAX", GameConfig.Configuration.MaxSectorNumberForAllPlayMode.ToString() });
                systemName.text = i18n.t("cs.navigation.systemHover.title", new string[] { "NAME", GameState.PlayerState.CurrentSystem.VisibleName });
                poiNavigationButtonsHolder.GetComponent<UIGroupManager>().Show();
            }

            else if(poiNavigationButtonsHolder.GetComponent<UIGroupManager>().State != UIGroupManagerState.disapearing
                && poiNavigationButtonsHolder.GetComponent<UIGroupManager>().State != UIGroupManagerState.hidden)
            {
                
                poiNavigationButtonsHolder.GetComponent<UIGroupManager>().Hide(0);
                if (!EventInProgress)
                {
                    CommandCenterView.Instance.LightenCommandCenter(null);
                }

                // After the map's hide completes, the POIs are refreshed and hover is restored
                // only when the cancel button closed the map.
                systemNavigationViz.Hide(() => {
                    systemNavigationViz.RefreshPois();
                    if (localNavigationCloseWithExitButton)
                    {
                        AllowHoverOnHero = true;
                    }
                });

            }
        }

        /// <summary>
        /// Clears the cancel flag, so a later close by clicking a POI leaves hero hover off.
        /// </summary>
        public void NavigatePOIClickedCb()
        {
            NavigationPoiButtonsDisplayed = true;
            localNavigationCloseWithExitButton = false;
        }
        /// <summary>
        /// The flag is set after the refresh triggered by the setter. It is read only inside the
        /// hide completion callback.
        /// </summary>
        public void CancelPOINavigationClickedCb()
        {
            NavigationPoiButtonsDisplayed = false;
            localNavigationCloseWithExitButton = true;
        }


        /// <summary>
        /// Priority order: a saved bookmark wins, then a deferred continuation, then a pending
        /// story dialog, and otherwise the event's own dialog.
        /// </summary>
        public void StartOrResumeEventDialog()
        {
            RefuelPanel.RefreshState(true);
            GameState.PlayerState.CurrentPOI.eventInProgress = true;

            // Removing before adding prevents a duplicate completion listener when an event is
            // resumed.
            DialogController.OnDialogCompletedEvent.RemoveListener(OnDialogCompletedCb);
            DialogController.OnDialogCompletedEvent.AddListener(OnDialogCompletedCb);

            EventDefinition eventDefinition = GameState.PlayerState.CurrentPOI.EventDefinition;

            if (GameState.PlayerState.dialogBookmark != null)
            {
                DialogController.GoToBookmark(GameState.PlayerState.dialogBookmark);

                // Clearing the bookmark after use stops the next resume from jumping to it again.
                GameState.PlayerState.dialogBookmark = null;
            }
            else if (DialogController.WaitingForDeferred)
                DialogController.Continue(true);
            else if (!GameState.CurrentSaveState.StoryProgression.TryStartingStoryDialog(DialogController)) {
                // Marked seen only when the event's own dialog starts, not on a bookmark, deferred
                // or story path.
                GameState.CurrentSaveState.MarkEventSeen(eventDefinition.Id);
                DialogController.StartWithDialogId(eventDefinition.DialogLocalizerId);
            }
            AnalyticsHelper.EventShown(eventDefinition);
            SystemController.RefreshSun();

            RefreshSystemView();
        }

        void OnDialogCompletedCb()
        {
            // Completion is ignored while a follow-up dialog id is queued. With cinema mode
            // active, finalization waits for its deactivation and the completion listener is
            // removed.
            if (dialogController.NextDialogId == null){
                if (CinemaModeController.IsActivated){
                    DialogController.OnDialogCompletedEvent.RemoveListener(OnDialogCompletedCb);
                    CinemaModeController.OnCinemaModeDeactivated += FinalizeDialog;
                }
                else
                    FinalizeDialog();
            }
        }

        void FinalizeDialog() {
            // Unsubscribes unconditionally, so a cinema deactivation finalizes only once.
            CinemaModeController.OnCinemaModeDeactivated -= FinalizeDialog;

            //Will turn off the dialog view
            StartCoroutine(EndDialogAtEndOfFrame());
        }

        /// <summary>
        /// Clears the dialog in progress, then takes the normal end path without waiting for
        /// completion.
        /// </summary>
        public void ForceDialogEnd()
        {
            DialogController.ClearDialogInProgress();
            FinalizeDialog();
        }

        /// <summary>
        /// When the dialog ends, the call chain ends with this and must extends with the existing logic that will start/resume the next 
        /// point in the state machine.
        /// 
        /// so before without a story arc, the system view and the background had to swap picture.  This is done by using two state events of the state machine,
        /// and they are called at end of frame so that the swapping logic can effectively run in Update/LateUpdate and wont
        /// hide/show a panel that will get modified even if it was already hidden since how the UIGroupManager computed the way shown/hide.
        /// </summary>
        /// <returns></returns>
        IEnumerator EndDialogAtEndOfFrame()
        {
            // Waiting until end of frame lets the Update and LateUpdate view swaps settle before
            // the FSM is told the event ended.
            yield return new WaitForEndOfFrame();
            explorationControllerBehaviour.EndingEvent();
        }

        /// <summary>
        /// Post-event bookkeeping: lightens the view, marks the event processed, clears the dialog,
        /// rebuilds the action buttons, handles overflowing props and counts anomalies.
        /// </summary>
        public void EndEventDialog()
        {
            CommandCenterView.Instance.LightenCommandCenter(null);

            GameState.PlayerState.CurrentPOI.EventProcessed();
            DialogController.ClearDialogInProgress();

            RebuildPOIActionsButtons();

            CheckForOverflowingBattleshipProps();

            // The anomaly counter grows only for threats that were overcome in events without a
            // story tag.
            if (GameState.CurrentRunState.PlayerState.CurrentPOI.ThreatStatus == PotentialThreatStatus.Overcome
            && !GameState.CurrentRunState.PlayerState.CurrentPOI.EventDefinition.HasStoryTag)
            {
                GameState.CurrentSaveState.anomalyEventDoneCount++;
            }
        }

        /// <summary>
        /// shopIsShown is flipped now, and flipped again each time shopUI invokes the callback
        /// given to Toggle.
        /// </summary>
        public void OpenShopUI()
        {
            shopUI.Init(GameState.PlayerState.CurrentPOI.Shop, this, false);
            shopUI.Toggle(()=>
            {
                ToggleShopStatus();
            });
            ToggleShopStatus();
        }

        /// <summary>
        /// Unlike ToggleShopStatus, this forces the flag false and always refreshes. Hover comes
        /// back only if the shop had been open.
        /// </summary>
        public void CloseShopUI()
        {
            bool wasPreviouslyShown = shopIsShown;
            shopUI.Hide();
            shopIsShown = false;
            if(wasPreviouslyShown) AllowHoverOnHero = true;
            RefreshSystemView();
        }

        private void RebuildPOIActionsButtons()
        {
            // An expedition takes precedence over a shop. A POI with neither turns both panels
            // off.
            if (GameState.PlayerState.CurrentPOI.HasExpedition)
            {
                shopPanel.gameObject.SetActive(false);

                expeditionPanel.gameObject.SetActive(true);
                
                expeditionInfo.Init(GameState.PlayerState.CurrentPOI);
            }
            else if (GameState.PlayerState.CurrentPOI.hasShop)
            {
                expeditionPanel.gameObject.SetActive(false);

                shopPanel.Init(GameState.PlayerState.CurrentPOI.Shop);
                shopPanel.gameObject.SetActive(true);
            }
            else
            {
                shopPanel.gameObject.SetActive(false);
                expeditionPanel.gameObject.SetActive(false);
            }
        }

        void OnLevelUpgradedCb(UpgradeItem _upgradeItem) {
        }

        public void StartOfficerSelectionClickCb()
        {
            // The "ExpeditionStarted" scene event fires only when the command center invokes this
            // callback.
            CommandCenterController.Instance.SetExpeditionMode(() =>
            { SceneHolder.TriggerEvent(this, "ExpeditionStarted"); }
            );
        }
        
        void OnShopButtonHovered(ListItemButtonUI _listItemButton) {

            CommandCenterView.Instance.UnitInfoPopupUI.Show(((ShopItem)_listItemButton.ListItem).GetBattleshipPropDefinition(), _listItemButton.transform as RectTransform, null);
        }

        void OnShopButtonClosing(ListItemButtonUI _listItemButton) {

            CommandCenterView.Instance.UnitInfoPopupUI.Hide();
        }

        /// <summary>
        /// Instantiates a copy of the prefab under the parent and returns the copy's component of
        /// type T.
        /// </summary>
        T BuildGenericButton<T>(T _prefab, Transform _buttonParent)where T : Component
        {
            return Instantiate(_prefab, _buttonParent);
        }

        /// <summary>
        /// Acts only while the battleship has an overflowing prop. It wraps the first overflowing
        /// category as ShopItem at shops or DroppableItem elsewhere.
        /// </summary>
        public void CheckForOverflowingBattleshipProps() {

            if(GameState.PlayerState.Battleship.HasOverflowingProp()) {

                // The type is passed to CreateItemList, which builds each wrapper through its
                // constructor taking an IBattleshipProp.
                Type dropableType = GameState.PlayerState.CurrentPOI.hasShop ? typeof(ShopItem) : typeof(DroppableItem);
                // Different cast depending on the buffered list.
                List<IListItem> propList = new List<IListItem>();

                // A null category leaves propList empty.
                BufferedListType? bufferedListType = GameState.PlayerState.Battleship.GetFirstOverflowingPropType();

                if(bufferedListType != null) {
                    switch(bufferedListType.Value) {
                        case BufferedListType.Officers:
                            propList = CreateItemList<OfficerState>(GameState.PlayerState.Battleship.Officers, dropableType);
                            break;
                        case BufferedListType.Squadrons:
                            propList = CreateItemList<SquadronState>(GameState.PlayerState.Battleship.Squadrons, dropableType);
                            break;
                        case BufferedListType.Weapons:
                            propList = CreateItemList<BattleshipWeaponState>(GameState.PlayerState.Battleship.Weapons, dropableType);
                            break;
                        case BufferedListType.Systems:
                            propList = CreateItemList<IUpdatable>(GameState.PlayerState.Battleship.AuxiliarySystems, dropableType);
                            break;
                    }
                }



                // At a shop the list is not used and the sell panel opens instead. The close
                // callback reruns this check, so the sell panel reopens while props still
                // overflow.
                if (GameState.PlayerState.CurrentPOI.hasShop)
                {
                    if (shopIsShown)
                    {
                        shopUI.OpenSellingPanel(true);
                    }
                    else
                    {
                        shopUI.Init(GameState.PlayerState.CurrentPOI.Shop, this, _forceSell: true);
                        shopUI.Toggle(() => { ToggleShopStatus(); CheckForOverflowingBattleshipProps(); });
                        ToggleShopStatus();
                    }
                }
                else
                {
                    itemSelectionPanel.OpenDropPanel(propList);
                }
            }
            // The star map toggle is refreshed whether or not anything overflowed.
            if (CommandCenterController.Instance != null)
                CommandCenterController.Instance.RefreshToggleStarMap();
        }

        /// <summary>
        /// Wraps each element by reflection into an instance of the given type. Example: three
        /// officers with typeof(DroppableItem) give three DroppableItem entries.
        /// </summary>
        public List<IListItem> CreateItemList<T>(IEnumerable<T> _list, Type type) {
            List<IListItem> returnList = new List<IListItem>();
            foreach(T prop in _list) {
                Assert.IsNotNull(prop as IBattleshipProp, "Must use a IBattleshipProp list !");
                var item = (IListItem)Activator.CreateInstance(type, new object[] { prop as IBattleshipProp });
                returnList.Add(item);
            }
            return returnList;
        }

        /// <summary>
        /// Overflow handling runs only after a successful purchase.
        /// </summary>
        public void TryBuy(Shop _shop, ShopItem _buyable)
        {

            if (_buyable.TryBuy())
            {
                CheckForOverflowingBattleshipProps();
            }
            
        }

        /// <summary>
        /// Opening the drop panel sets SelectingDropable (which refreshes the view) and disables
        /// hero hover. Closing reverses both.
        /// </summary>
        private void OnDropableSelectionEnteredCb(UIGroupManager _repairableWindow)
        {
            SelectingDropable = true;
            AllowHoverOnHero = false;
        }

        private void OnDropableSelectionExitedCb(UIGroupManager _repairableWindow)
        {

            SelectingDropable = false;
            AllowHoverOnHero = true;
        }

        /// <summary>
        /// Same toggle pattern as OpenShopUI: flipped now and again whenever the upgrade view
        /// invokes the callback.
        /// </summary>
        public void OnUpgradeButtonClick()
        {
            CommandCenterView.Instance.ToggleUpgradeView(()=>
            {
                ToggleUpgradeStatus();
            });
            ToggleUpgradeStatus();
        }

        /// <summary>
        /// Hover is disabled while the upgrade view is shown, and the refuelling elements are
        /// hidden to match.
        /// </summary>
        public void ToggleUpgradeStatus() {
            upgradeIsShown = !upgradeIsShown;
            AllowHoverOnHero = !upgradeIsShown;

            if (upgradeIsShown)
                CommandCenterView.Instance.HideRefuellingElements();
            else
                CommandCenterView.Instance.ShowRefuellingElements();

            RefreshSystemView();
        }

        /// <summary>
        /// Opening the shop also calls EnableOfficerSelection with both arguments false and hides
        /// the refuelling elements.
        /// </summary>
        public void ToggleShopStatus()
        {
            shopIsShown = !shopIsShown;
            AllowHoverOnHero = !shopIsShown;
            if (shopIsShown) {
                CommandCenterController.Instance.EnableOfficerSelection(false, false);
                CommandCenterView.Instance.HideRefuellingElements();
            }                
            else
                CommandCenterView.Instance.ShowRefuellingElements();
            RefreshSystemView();
        }

        /// <summary>
        /// An appearing group is first snapped to shown, so the hide starts from a settled state.
        /// Confined mode blocks hiding, but the shop and upgrade UI close in every case.
        /// </summary>
        public void HideSystemUI(bool _instant = false)
        {
            if (allUIGroup.State == UIGroupManagerState.appearing)
                allUIGroup.InstantShow();

            if (RootScene.GameInConfinedMode) {
                Debug.LogWarning("Cannot leave system in Confined Mode.");
            }
            else {
                // OnUIHidden unsubscribes itself, so each hide raises OnSystemViewHidden once.
                allUIGroup.OnGroupHidden += OnUIHidden;
                if (_instant)
                    allUIGroup.InstantHide(false);
                else
                    allUIGroup.Hide(0);
                RefreshSystemView();
            }

            CloseShopUI();
            CommandCenterView.Instance.UpgradeUI.Hide();
        }

        /// <summary>
        /// Subscribes OnUIShown before showing, refreshes the panels, then sends
        /// "DisplaySystemView" to the FSM.
        /// </summary>
        public void ShowSystemUI()
        {
            allUIGroup.OnGroupShown += OnUIShown;
            allUIGroup.Show();

            RefreshSystemView();

            explorationControllerBehaviour.FiniteStateMachine.Event("DisplaySystemView");
        }

        public void OnUIShown(UIGroupManager _uiGroup)
        {
            allUIGroup.OnGroupShown -= OnUIShown;

            if (OnSystemViewShown != null)
                OnSystemViewShown();
        }

        public void OnUIHidden(UIGroupManager _uiGroup)
        {
            _uiGroup.OnGroupHidden -= OnUIHidden;

            if (OnSystemViewHidden != null)
                OnSystemViewHidden();
        }

        /// <summary>
        /// Sends "ReturnToNavigation" to the FSM held by the listener that Init set.
        /// </summary>
        public void ReturnToNavigationFSM()
        {
            explorationControllerBehaviour.FiniteStateMachine.Event("ReturnToNavigation");
        }
    }
}
