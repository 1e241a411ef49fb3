/*
 * Shows one officer as a lockable tile. Init reads the unlock flag from the current save state,
 * loads the officer definition by officerId, spawns a frozen, scaled-down character visual and
 * shows the locked or unlocked frame. It then rebuilds the growth pips and resets the border.
 * SetReady has to follow Init: for an unlocked officer, Init sets neither the ready or gestation
 * marker nor the visual's tint. Pointer events fade the background and pass a status text and this
 * tile to the OnHovered and OnClicked listeners, while Select and Unselect recolour the ready
 * border.
 */
using CryingSuns.Fight;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using CryingSuns.Expedition;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using Spine.Unity;

namespace CryingSuns.Customization
{
    public class OfficerLockableUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        #region Events
        /// <summary>
        /// Raised with true and a status text on pointer enter, and with false and an empty string
        /// on pointer exit; the tile itself is the last argument.
        /// </summary>
        public UnityEngine.Events.UnityAction<bool, string, OfficerLockableUI> OnHovered;
        public UnityEngine.Events.UnityAction<OfficerLockableUI> OnClicked;
        #endregion

        #region Variables
        [SerializeField]
        private RectTransform lockedStatus;
        [SerializeField]
        private Image background;
        [SerializeField]
        private RectTransform unlockedStatus;
        [SerializeField]
        private RectTransform inGestationStatus;
        [SerializeField]
        private RectTransform readyStatus;
        [SerializeField]
        private Image readyStatusBorder;

        [SerializeField]
        private TextMeshProUGUI officerName;
        [SerializeField]
        private RectTransform officerVizHolder;

        [SerializeField]
        private Transform growthStatus;
        [SerializeField]
        private Transform growthStatusLevelPrefab;

        [SerializeField]
        private GameObject newLabel;

        private CharacterBehaviour officerViz;
        private OfficerDefinition officerDefinition;
        private int growthLevel;
        /// <summary>
        /// Set in the inspector or through OfficerId; Init prefixes it with "officer-" for the
        /// unlock check and looks up the definition with it, so it must be set before Init.
        /// </summary>
        [GenericDatabaseId(DatabaseType.Officers, true)]
        [SerializeField]
        private string officerId;

        /// <summary>
        /// Current background fade; replaced on each pointer enter or exit and killed on destroy.
        /// </summary>
        private Sequence hoverSequence;

        /// <summary>
        /// isUnlocked comes from the save state in Init; isAvailable is only set by SetReady and
        /// stays false until then.
        /// </summary>
        private bool isUnlocked;
        private bool isAvailable;
        #endregion

        #region Properties
        public string OfficerId
        {
            get { return this.officerId; }
            set { this.officerId = value; }
        }

        public OfficerDefinition Definition
        {
            get { return this.officerDefinition; }
        }

        public bool IsUnlocked
        {
            get { return this.isUnlocked; }
        }

        public bool IsAvailable
        {
            get { return this.isAvailable; }
        }
        #endregion

        #region Public methods
        public void Init(int _growthLevel, bool isNew = false)
        {
            SaveState saveState = GameState.CurrentSaveState;

            this.isUnlocked = saveState.UnlocksModel.IsUnlocked("officer-" + this.officerId);
            this.officerDefinition = GameConfig.GetDefinition<OfficerDefinition>(DatabaseType.Officers, this.officerId);
            // The visual is spawned under officerVizHolder and shrunk to 0.38 of its size, and its
            // skeleton time scale is set to 0 so the animation stays frozen.
            this.officerViz = this.officerDefinition.InstantiateInCanvas(this.officerVizHolder);
            this.officerViz.transform.localScale = Vector3.one * 0.38f;
            this.officerViz.GetComponentInChildren<SkeletonGraphic>(true).timeScale = 0;
            this.officerName.text = this.officerDefinition.I18nName;

            if(this.isUnlocked)
            {
                this.unlockedStatus.gameObject.SetActive(true);
                this.lockedStatus.gameObject.SetActive(false);
            }
            else
            {
                // A locked officer also hides the gestation marker; for an unlocked one that
                // marker is left to SetReady.
                this.lockedStatus.gameObject.SetActive(true);
                this.unlockedStatus.gameObject.SetActive(false);
                this.inGestationStatus.gameObject.SetActive(false);
            }

            this.newLabel.SetActive(isNew);

            // Unselect puts the border back to the primary colour, so the tile starts out
            // unselected.
            this.RefreshGrowingState(_growthLevel);
            this.Unselect();
        }

        /// <summary>
        /// Rebuilds one pip per max growth level and colours the pips by comparing a countdown with
        /// level plus one. With max 3 and level 1, the first pip is darkened (3 against 2), the
        /// second blinks (2 equals 2) and the third is filled (1 is less than 2). Level 0 leaves
        /// only the last pip blinking, and a level at or above max fills every pip.
        /// </summary>
        public void RefreshGrowingState(int _growthLevel)
        {
            this.growthLevel = _growthLevel;
            int maxStates = GameConfig.Configuration.OfficerConfiguration.MaxSpecialOfficerGrowthLevel;

            this.growthStatus.DestroyChildren();
            for (int i = 0; i < maxStates; i++)
            {
                GameObject.Instantiate(this.growthStatusLevelPrefab, this.growthStatus);
            }
            foreach (Transform t in this.growthStatus)
            {
                if (maxStates < this.growthLevel + 1)
                {
                    t.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EWithAlpha(1);
                    t.GetComponent<UIGraphicColorBlink>().StopBlinking();
                }
                else if (maxStates == this.growthLevel + 1)
                {
                    // The blinking pip gets no colour here; its look is left to the blink
                    // component.
                    t.GetComponent<UIGraphicColorBlink>().StartBlinking();
                }
                else
                {
                    t.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor.EDarken(0.875f, 0.25f);
                    t.GetComponent<UIGraphicColorBlink>().StopBlinking();
                }
                maxStates--;
            }
        }

        public void SetReady(bool _available)
        {
            this.isAvailable = _available;

            // The gestation marker shows only for an unlocked officer that is not available, and
            // the ready marker only for an unlocked one that is; a locked officer shows neither.
            this.inGestationStatus.gameObject.SetActive(!this.isAvailable && this.isUnlocked);
            SkeletonGraphic vizSkeletonGraphic = this.officerVizHolder.GetComponentInChildren<SkeletonGraphic>(true);
            if (vizSkeletonGraphic != null)
            {
                // Locked officers show as a black silhouette whatever their availability,
                // unavailable ones are darkened, and ready ones keep full white.
                if (!this.isUnlocked)
                {
                    vizSkeletonGraphic.color = Color.black;
                }
                else if (!this.isAvailable)
                {
                    vizSkeletonGraphic.color = Color.white.EDarken();
                }
                else
                {
                    vizSkeletonGraphic.color = Color.white;
                }
            }

            this.readyStatus.gameObject.SetActive(this.isAvailable && this.isUnlocked);
        }
        #endregion

        #region UI methods
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Turns left is the max growth level minus the current level; with max 3 and level 1
            // it is 2. It only feeds the growing text.
            int turnsLeft = GameConfig.Configuration.OfficerConfiguration.MaxSpecialOfficerGrowthLevel - this.growthLevel;
            // Unlocked and available picks the available key, unlocked but not available picks the
            // growing key with TURNS filled in, and locked picks the locked key whatever the
            // availability.
            string text = this.IsUnlocked ?
                                this.isAvailable ?
                                    "cs.ui.custo.dna.available".t() :
                                     "cs.ui.custo.dna.growing".t("TURNS", turnsLeft.ToString()) :
                                 "cs.ui.custo.dna.locked".t();

            if(this.OnHovered != null)
            {
                this.OnHovered(true, text, this);
            }

            // Killing the previous fade first keeps an enter fade and an exit fade from running on
            // the background at once; enter raises alpha to 0.35 and exit drops it to 0.25, both
            // over 0.15 seconds.
            CleanHoverSequence();
            this.hoverSequence = DOTween.Sequence();
            this.hoverSequence.Append(this.background.DOFade(0.35f, 0.15f));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if(this.OnHovered != null)
            {
                this.OnHovered(false, "", this);
            }

            CleanHoverSequence();
            this.hoverSequence = DOTween.Sequence();
            this.hoverSequence.Append(this.background.DOFade(0.25f, 0.15f));
        }

        private void CleanHoverSequence()
        {
            // Only a still-active sequence is killed, and the field is cleared either way.
            if (this.hoverSequence != null && this.hoverSequence.IsActive())
            {
                this.hoverSequence.Kill();
            }
            this.hoverSequence = null;
        }

        /// <summary>
        /// Stops every pip's blink when the tile is destroyed, skipping children that are already
        /// gone.
        /// </summary>
        private void OnDestroy()
        {
            this.CleanHoverSequence();
            foreach (Transform t in this.growthStatus)
            {
                if (t != null)
                {
                    t.GetComponent<UIGraphicColorBlink>().StopBlinking();
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if(this.OnClicked != null)
            {
                this.OnClicked(this);
            }
        }

        public void Select()
        {
            // Selection shows only through the ready border colour: positive when selected,
            // primary otherwise.
            this.readyStatusBorder.color = GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
        }

        public void Unselect()
        {
            this.readyStatusBorder.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
        }
        #endregion

    }
}
