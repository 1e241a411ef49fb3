/*
 * Holds the expedition scene's UI references and switches the canvases, the planet hologram and
 * the map between the officer-choice step and the situation view. The officer choice panel's pick
 * is relayed through OnOfficerChosen, and the end of its hiding through OnOfficerChoiceHidden.
 * Callers therefore show the choice, wait for a pick, then hide it and wait for the hidden event.
 */
using CryingSuns.Dialogs;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UITools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Expedition {
    public class ExpeditionSceneView : MonoBehaviour {
        //Events
        public UnityAction<OfficerState> OnOfficerChosen;
        public UnityAction OnOfficerChoiceHidden;

        //Data
        [SerializeField] public UIGroupManager expeditionMap;
        [SerializeField] private ExpeditionOfficerChoiceScreen officerChoicePanel;
        [SerializeField] public ExpeditionPathViz expeditionPathViz;
        [SerializeField] public ExpeditionGround expeditionGround;
        [SerializeField] public ExpeditionSituationViz expeditionSituationVizPrefab;
        [SerializeField] public Transform situationHolder;
        [SerializeField] public SaynetesController sayneteHolder;
        [SerializeField] public RectTransform startingPositionHolder;
        [SerializeField] public Displayable landingPoint;
        [SerializeField] public TransmissionModuleUI TransmissionModuleUI;
        [SerializeField] private GameObject planetHologram;
        [SerializeField] private GameObject mainCanvas,situationCanvas;
        private DialogChoiceController dialogController = null;
        public DialogChoiceController DialogController
        {
            get
            {
                // Looked up on first access and cached; if no such object exists the field stays
                // null and the search runs again on the next access.
                if (this.dialogController == null)
                    this.dialogController = FindObjectOfType<DialogChoiceController>();
                return this.dialogController;
            }
        }

        public bool NeedOrders { get; private set; }

        //--------

        private void Start() {
            // The map starts hidden without animation, so it only appears once ShowMap is called.
            expeditionMap.InstantHide(false);
        }

        //---- METHODS ----

        public void ShowOfficerChoice(ExpeditionModel _expeditionModel) {
            mainCanvas.SetActive(true);
            HideMap();
            officerChoicePanel.Init(_expeditionModel);
            planetHologram.SetActive(true);
            // Subscribed on each call and removed in HideOfficerChoice, so each show should be
            // paired with a hide or a single pick would be relayed twice.
            officerChoicePanel.OnOfficerChosen += OnOfficerChosenCb;
        }

        public void OnOfficerChosenCb(OfficerState _officer){
            if (OnOfficerChosen != null){
                OnOfficerChosen(_officer);
            }
        }

        public void HideOfficerChoice() {
            officerChoicePanel.OnOfficerChosen -= OnOfficerChosenCb;
            planetHologram.SetActive(false);
            officerChoicePanel.OnGroupHidden += OnOfficerChoiceHiddenCb;
            // The main canvas is turned off only once the panel reports that it is hidden, in
            // OnOfficerChoiceHiddenCb, while the situation canvas is turned on right away.
            officerChoicePanel.Hide(0);
            situationCanvas.SetActive(true);
        }

        public void OnOfficerChoiceHiddenCb(UIGroupManager _uiGroupManager) {
            mainCanvas.SetActive(false);
            if (OnOfficerChoiceHidden != null) {
                OnOfficerChoiceHidden();
            }
        }

        public Sequence ShowMap() {
            expeditionMap.Show(-1);
            planetHologram.SetActive(true);
            // Returns the panel's ground-to-mission transition for the caller to use; the map and
            // the hologram have already been shown when it is built.
            return officerChoicePanel.BuildTransitionGroundToMissionSequence();
        }

        public void HideMap() {
            expeditionMap.Hide(0);
        }
    }
}
