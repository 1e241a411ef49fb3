/*
 * Drives one clickable choice line in a dialog panel. Init reads a DialogChoiceEntry and the
 * DialogModel to set the text and colour, the condition icon, the cost items and whether the
 * choice can be picked, and it must run before Show or ActivateInteractivity because it is what
 * assigns canvasGroup. Show and Hide build DOTween slide-and-fade sequences into the shared
 * apparitionSequence field, and GetValidationAnimation reuses that field after calling Hide.
 * Pointer enter and exit run hover tweens until the choice is clicked. A click plays a sound and
 * raises OnClicked, and GetLevelToGo and GetLevel turn bookmark strings into depth numbers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Assertions;
using DG.Tweening;
using System;
using CryingSuns.Outcomes;
using CryingSuns.UI;
using CryingSuns.Tools.Audio;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Expedition;
using TMPro;

namespace CryingSuns.Dialogs
{
    [RequireComponent(typeof(CanvasGroup))]
    public class DialogChoiceView : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Colors")]
        [SerializeField] private Color ValidatedChoiceBackgroundColor = new Color32(0, 251, 251, (byte)(.85f * 256));
        [SerializeField] private Color SelectedChoiceBackgroundColor = new Color32(0, 23, 23, (byte)(.85f * 256));
        [SerializeField] private Color NonSelectChoiceBackgroundColor = new Color32(0, 0, 0, (byte)(.85f * 256));
        
        private const float DEFAULT_TRANSITION_TIME = .25f;
        private const float DEFAULT_VALIDATION_ANIMATION_TIME = .25f;
        private const float APPARITON_DURATION = .20f;
        private const float DISPARITON_DURATION = .25f;
        public static readonly float BETWEEN_2_DELAY = 0.15f;
        private const float NEW_ENTRY_DELAY = 0.5f;

        [SerializeField] private TMP_Text choiceTextField;
        [SerializeField] private Image Stroked;
        [SerializeField] private Image Background;
        [SerializeField] private Transform ConditionHolder;
        [SerializeField] private Transform CostHolder;
        [SerializeField] private Image RiskyIcon;
        [SerializeField] private OutcomeItemUI OutcomeResourcePrefab;
        [SerializeField] private GameObject NewChoiceTag;
        [SerializeField] private GameObject NewChoiceNumber;
        public Direction apparitionTo = Direction.center;
        public Direction disparitionTo = Direction.center;
        /// <summary>
        /// Holds the latest Show or Hide sequence; building a new one kills the running one through
        /// CleanApparitionSequence.
        /// </summary>
        Sequence apparitionSequence = null;

        /// <summary>
        /// Target alpha for the Show fade; Init sets it to 1 for a selectable choice and 0.5 for a
        /// greyed one.
        /// </summary>
        float alphaValue = 1;
        /// <summary>
        /// Computed in Init; ActivateInteractivity only lets the choice block raycasts when this is
        /// true.
        /// </summary>
        bool choiceIsActive;
        /// <summary>
        /// Value passed as QTY to cost tooltips; when a choice has both a squadron and an officer
        /// cost, the officer count is written last and wins.
        /// </summary>
        int amountInTranslation = 1;

        [SerializeField] private TextMeshProUGUI newTagTextFieldUItranslate;

        private IconPrefab conditionIcon = null;
        public event UnityAction<DialogChoiceView> OnClicked;
        private DialogChoiceEntry referenceEntry = null;
        /// <summary>
        /// Looks up the prefab again on every access rather than caching the sprite.
        /// </summary>
        private Sprite DefaultSquadronIcon { get { return GameConfig.ProdDefinitions.Prefabs.GetGameObject("BS_Room_Squadrons").GetComponent<Image>().sprite; } }
        private Sprite DefaultOfficerIcon { get { return GameConfig.ProdDefinitions.Prefabs.GetGameObject("Officer-icon").GetComponent<Image>().sprite; } }
        private CanvasGroup canvasGroup;
        Sequence hoverSequence = null;
        /// <summary>
        /// Calls GetComponent on every access, so each use in Show and Hide repeats the lookup.
        /// </summary>
        private RectTransform ChoiceRectTransfrom { get { return GetComponent<RectTransform>(); } }
       
        public DialogChoiceEntry ReferenceEntry { get { return referenceEntry; } }
        DialogModel dialogModel = null;
        bool isChoiceValidated = false;

        private void Awake()
        {
            // Attaches the blur helper to the background at runtime and hands it this object's
            // CanvasGroup.
            Background.gameObject.AddComponent<DialogBackgroundBlurManager>().Init(GetComponent<CanvasGroup>());
        }

        /// <summary>
        /// Kills the sequence only while it is still active, and always clears the reference so the
        /// next Show or Hide starts fresh.
        /// </summary>
        void CleanApparitionSequence()
        {
            if(apparitionSequence != null && apparitionSequence.IsActive())
            {
                apparitionSequence.Kill();
            }
            apparitionSequence = null;
        }

        public void DeactivateInteractivity()
        {
            canvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// Restores raycast blocking only for choices Init marked active, so greyed choices stay
        /// unclickable even after activation.
        /// </summary>
        public void ActivateInteractivity()
        {
            canvasGroup.blocksRaycasts = choiceIsActive;
        }

        /// <summary>
        /// Slides the view into its current anchored position from half its height away and fades
        /// it to alphaValue after _delay. Raycasts are turned off first, so the caller must call
        /// ActivateInteractivity afterwards.
        /// </summary>
        public void Show(float _delay)
        {
            DeactivateInteractivity();

            Vector2 directionVector = Vector2.zero;
            // For a view 80 units tall the slide distance is 40.
            float translationLenght = ChoiceRectTransfrom.sizeDelta.y / 2f;
            float apparitionDuration = APPARITON_DURATION;
            // 0.2 * 0.2 = 0.04, so the fade below lasts 0.2 - 0.04 = 0.16 s while the slide lasts
            // 0.2 s.
            float alphaApparitionDuration = apparitionDuration * APPARITON_DURATION;
            // Direction.center matches no case and leaves the vector at zero, so the view only
            // fades in place.
            switch (apparitionTo)
            {
                case Direction.bottom:
                    directionVector = Vector2.down;
                    break;
                case Direction.top:
                    directionVector = Vector2.up;
                    break;
                case Direction.left:
                    directionVector = Vector2.left;
                    break;
                case Direction.right:
                    directionVector = Vector2.right;
                    break;
            }

            CleanApparitionSequence();
            apparitionSequence = DOTween.Sequence();

            Vector2 goalPosition = ChoiceRectTransfrom.anchoredPosition;
            // The view is moved back against the direction first. For Direction.bottom the vector
            // is down, so the view starts half a height above its goal and moves down into place.
            ChoiceRectTransfrom.anchoredPosition = goalPosition - directionVector * translationLenght;

            // A choice gated by a Seen condition that the model still reports as not shown waits
            // an extra 0.5 s, so it appears after the others.
            if (!dialogModel.WasChoiceAlreadyShown(ReferenceEntry) && ReferenceEntry.HasConditionOfType(DialogChoiceConditionType.Seen))
            {
                _delay += NEW_ENTRY_DELAY;
            }
            apparitionSequence.Insert(0.0f, ChoiceRectTransfrom.DOAnchorPos(goalPosition, apparitionDuration));
            apparitionSequence.Insert(0.0f, canvasGroup.DOFade(alphaValue, apparitionDuration - alphaApparitionDuration));
            // Prepending the delay pushes both tweens back together, and the OutCubic ease applies
            // to the whole sequence.
            apparitionSequence.PrependInterval(_delay);
            apparitionSequence.SetEase(Ease.OutCubic);
            // Only Show raises OnDialogChoiceViewAnimationFinished; Hide sets no completion
            // callback.
            apparitionSequence.OnComplete(NotifyOnAnimationFinished);
        }
        public event UnityAction OnDialogChoiceViewAnimationFinished;

        /// <summary>
        /// Slides the view half its height from its current position in disparitionTo and fades it
        /// to zero after _delay. Init sets that direction to left.
        /// </summary>
        public void Hide(float _delay)
        {
            Vector2 directionVector = Vector2.zero;
            float translationLenght = ChoiceRectTransfrom.sizeDelta.y / 2f;
            float disparitionDuration = DISPARITON_DURATION;
            // 0.25 * 0.2 = 0.05, so the fade starts 0.05 s into the slide and runs for 0.20 s,
            // ending with the 0.25 s slide.
            float alphaDisparitionDuration = disparitionDuration * APPARITON_DURATION;
            switch (disparitionTo)
            {
                case Direction.bottom:
                    directionVector = Vector2.down;
                    break;
                case Direction.top:
                    directionVector = Vector2.up;
                    break;
                case Direction.left:
                    directionVector = Vector2.left;
                    break;
                case Direction.right:
                    directionVector = Vector2.right;
                    break;
            }

            // Replacing the sequence kills a Show that is still running, so the view leaves from
            // wherever it stopped.
            CleanApparitionSequence();
            apparitionSequence = DOTween.Sequence();

            Vector2 goalPosition = ChoiceRectTransfrom.anchoredPosition + directionVector * translationLenght;

            apparitionSequence.Insert(0.0f, ChoiceRectTransfrom.DOAnchorPos(goalPosition, disparitionDuration));
            apparitionSequence.Insert(alphaDisparitionDuration, canvasGroup.DOFade(0, disparitionDuration - alphaDisparitionDuration));
            apparitionSequence.PrependInterval(_delay);
            apparitionSequence.SetEase(Ease.InCubic);
        }

        /// <summary>
        /// Sets up the view for one choice entry: colour and text, the condition icon, the cost
        /// row, whether the choice is selectable, and an invisible start state for Show.
        /// </summary>
        public void Init(DialogChoiceEntry _choiceEntry, DialogModel _dialogModel)
        {
            Assert.IsNotNull(_choiceEntry, "The choice entry should not be null");

            // The fade target is reset here and recomputed at the end from choiceIsActive.
            alphaValue = 0;
            apparitionTo = Direction.bottom;
            disparitionTo = Direction.left;

            referenceEntry = _choiceEntry;
            dialogModel = _dialogModel;
            bool _isChoiceAlreadySelected = _dialogModel.WasChoiceAlreadySelected(_choiceEntry);
            amountInTranslation = 1;

            Color choiceColor = _choiceEntry.Type.GetColor();
            string translatedTextField = _choiceEntry.FormattedText;
            bool areConditionsOK = true;

            bool isConditional = _choiceEntry.IsConditional;
            if (isConditional)
            {
                // Conditions are checked against the current run state and the triggers this
                // dialog has already seen; unconditional choices count as fulfilled.
                areConditionsOK = _choiceEntry.AllConditionsAreFullfilled(GameState.CurrentRunState, _dialogModel.SeenTriggers);
            }

            // The condition slot is visible by default and the cost row hidden; later branches
            // hide the slot or reveal the row.
            ConditionHolder.gameObject.SetActive(true);
            CostHolder.gameObject.SetActive(false);

            switch (_choiceEntry.Type)
            {
                case DialogChoiceEntryType.Risky:
                    // With the lucky charm, a risky choice shows the auxiliary system's icon and
                    // takes the positive colour, which also tints the text and any icons made
                    // later.
                    if (CommandCenterController.Instance.DialogController.HasLuckyCharm)
                    {
                        AuxiliarySystemDefinition auxiliarySystemDefinition = GameConfig.GetDefinition<AuxiliarySystemDefinition>(DatabaseType.AuxiliarySystems, "RiskyWinner");
                        RiskyIcon.sprite = auxiliarySystemDefinition.Icon;
                        choiceColor = DialogChoiceEntryType.Positive.GetColor();
                    }
                    RiskyIcon.color = choiceColor;
                    RiskyIcon.enabled = true;
                    break;
                case DialogChoiceEntryType.Positive:
                    if (!areConditionsOK)
                    {
                        // A positive choice whose conditions fail shows a bracketed translated
                        // placeholder instead of its own text.
                        translatedTextField = "[" + i18n.t("cs.dialog.conditionnotok") + "]";
                    }
                    break;
                case DialogChoiceEntryType.Lore:
                case DialogChoiceEntryType.Back:
                case DialogChoiceEntryType.Exit:
                    // The icon prefab and tooltip key come from the lowercased type name; for Exit
                    // they are "exit-choice-icon" and "cs.dialog.condition.exit".
                    string prefabName = _choiceEntry.Type.ToString().ToLower();
                    PrefabDefinition conditionIconDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, prefabName + "-choice-icon");
                    conditionIcon = conditionIconDef.InstantiateIn<IconPrefab>(ConditionHolder);
                    conditionIcon.SetColor(choiceColor);
                    Tooltip tooltip = conditionIcon.GetComponentInChildren<Tooltip>();
                    tooltip.enabled = true;
                    tooltip.preferredPositionning = Positionning.BottomCenter;
                    tooltip.SetTranslationKeys("cs.dialog.condition." + prefabName);
                    break;
                case DialogChoiceEntryType.Neutral:
                default:
                    // Neutral and any unlisted type get no condition icon, so the slot is hidden.
                    ConditionHolder.gameObject.SetActive(false);
                    break;
            }

            // Conditional choices and every Lore choice go through condition handling; all others
            // just get the new tag hidden.
            if (_choiceEntry.IsConditional || _choiceEntry.Type == DialogChoiceEntryType.Lore)
            {
                bool isActive = true;
                if (_choiceEntry.HasConditionOfType(DialogChoiceConditionType.Seen))
                {
                    if (!_isChoiceAlreadySelected)
                    {
                        // A Seen-gated choice that was never selected is hidden outright when its
                        // Seen condition fails; once selected, it stays visible whatever the
                        // condition says.
                        isActive = _choiceEntry.GetFirstConditionOfType(DialogChoiceConditionType.Seen).IsFullfilled(GameState.CurrentRunState, _dialogModel.SeenTriggers);
                        this.gameObject.SetActive(isActive);
                    }
                }

                if (isActive)
                {
                    // Runs only for visible choices, because it also marks the entry as shown in
                    // the model.
                    UpdateNewTagVisibility(_choiceEntry, _dialogModel);

                    if (_choiceEntry.HasConditionOfType(DialogChoiceConditionType.Skill))
                    {
                        // The skill is the first parameter of the first Skill condition, and its
                        // enum name builds the prefab name, for example "Skill" + name + "Icon".
                        OfficerSkill? skill = _choiceEntry.GetFirstConditionOfType(DialogChoiceConditionType.Skill).GetParam<OfficerSkill>(0);
                        Assert.IsTrue(skill.HasValue, "Dialog should not provide a non existing skill");
                        string prefabName = "Skill" + skill.ToString() + "Icon";
                        PrefabDefinition conditionIconDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, prefabName);
                        conditionIcon = conditionIconDef.InstantiateIn<IconPrefab>(ConditionHolder);
                        conditionIcon.SetColor(choiceColor);
                        Tooltip tooltip = conditionIcon.GetComponentInChildren<Tooltip>();
                        tooltip.enabled = true;
                        tooltip.preferredPositionning = Positionning.BottomCenter;
                        tooltip.SetTranslationKeys(SkillsAndJobs.GetI18nNameKey(skill.Value));
                    }
                    else if (_choiceEntry.HasConditionOfType(DialogChoiceConditionType.Resources))
                    {
                        // Resource conditions can require wrecking squadrons or hurting officers;
                        // a quantity of 1 or more counts as a cost.
                        int squadronCost = _choiceEntry.GetFirstConditionOfType(DialogChoiceConditionType.Resources).GetWreckedConditionQty();
                        int officerCost = _choiceEntry.GetFirstConditionOfType(DialogChoiceConditionType.Resources).GetHurtConditionQty();
                        bool hasSquadronCost = squadronCost >= 1;
                        bool hasOfficerCost = officerCost >= 1;
                        CostHolder.gameObject.SetActive(true);

                        // Risky choices already carry the risky icon, so the generic resources
                        // icon is added only for the other types.
                        if (_choiceEntry.Type != DialogChoiceEntryType.Risky)
                        {
                            string prefabName = "resources-choice-icon";
                            PrefabDefinition conditionIconDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, prefabName);
                            conditionIcon = conditionIconDef.InstantiateIn<IconPrefab>(ConditionHolder);
                            conditionIcon.SetColor(choiceColor);
                            Tooltip tooltip = conditionIcon.GetComponentInChildren<Tooltip>();
                            tooltip.enabled = true;
                            tooltip.preferredPositionning = Positionning.BottomCenter;
                            tooltip.SetTranslationKeys("cs.dialog.condition.resources");
                        }

                        foreach (var item in _choiceEntry.GetFirstConditionOfType(DialogChoiceConditionType.Resources).GeneratedOutcomeResult.OutcomeItems)
                        {
                            // Generic wreck and hurt outcome items are skipped when a matching
                            // cost exists, because a count item with a default icon replaces each
                            // of them below.
                            bool shouldSkipSquadron = hasSquadronCost && item.type == OutcomeItemType.WreckSquadron;
                            bool shouldSkipOfficer = hasOfficerCost && item.type == OutcomeItemType.HurtOfficer;

                            if (!shouldSkipSquadron && !shouldSkipOfficer)
                            {
                                OutcomeItemUI outcomeUI = Instantiate(OutcomeResourcePrefab, CostHolder);
                                outcomeUI.Init(item, OutcomeFeedbackType.None, true, true);
                                outcomeUI.OnHoveredChanged += OnOutcomeUIHoveredChangedCb;
                            }
                        }


                        if (hasSquadronCost)
                        {
                            OutcomeItemUI squadronCostUI = Instantiate(OutcomeResourcePrefab, CostHolder);
                            squadronCostUI.Init(squadronCost.ToString(), DefaultSquadronIcon, OutcomeItemType.WreckSquadron);
                            squadronCostUI.OnHoveredChanged += OnOutcomeUIHoveredChangedCb;

                            // Written before the officer cost; for costs of 2 squadrons and 1
                            // officer the tooltip quantity ends up as 1.
                            amountInTranslation = squadronCost;
                        }
                        if (hasOfficerCost)
                        {
                            OutcomeItemUI officerCostUI = Instantiate(OutcomeResourcePrefab, CostHolder);
                            officerCostUI.Init(officerCost.ToString(), DefaultOfficerIcon, OutcomeItemType.HurtOfficer);
                            officerCostUI.OnHoveredChanged += OnOutcomeUIHoveredChangedCb;

                            amountInTranslation = officerCost;
                        }
                    }
                    else if (!_choiceEntry.HasConditionOfType(DialogChoiceConditionType.Seen) && _choiceEntry.Type != DialogChoiceEntryType.Lore)
                    {
                        // Any other condition type on a choice that is neither Seen-gated nor Lore
                        // fails this assertion; the message names only the first condition's type.
                        Assert.IsTrue(false, "DialogChoiceConditionType " + _choiceEntry.Conditions[0].ConditionType + "are not implented yet");
                    }
                }
            }
            else
            {
                NewChoiceTag.SetActive(false);
            }


            choiceTextField.color = choiceColor;
            choiceTextField.text = translatedTextField;
            canvasGroup = GetComponent<CanvasGroup>();
            // Lore and Back choices can always be picked; every other type only when it was never
            // selected before and its conditions hold.
            choiceIsActive = _choiceEntry.Type == DialogChoiceEntryType.Lore || _choiceEntry.Type == DialogChoiceEntryType.Back || (!_isChoiceAlreadySelected && areConditionsOK);
            canvasGroup.interactable = choiceIsActive;
            // The view starts transparent and ignores raycasts, so nothing can be clicked before
            // Show and ActivateInteractivity.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = 0;
            alphaValue = choiceIsActive ? 1 : 0.5f;

            // conditionIcon holds the last icon instantiated above. Clicks on it are forwarded to
            // ClickView so the icon selects the choice too, since it may catch the pointer before
            // this view does.
            if (conditionIcon != null)
            {
                EventTrigger eventTrigger = conditionIcon.GetComponentInChildren<EventTrigger>(true);
                if (eventTrigger != null)
                {
                    EventTrigger.TriggerEvent longPressTriggerEvent = new EventTrigger.TriggerEvent();
                    longPressTriggerEvent.AddListener((BaseEventData _event) => { ClickView(); });
                    EventTrigger.Entry entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerClick;
                    entry.callback = longPressTriggerEvent;
                    eventTrigger.triggers.Add(entry);
                }
            }
        }

        /// <summary>
        /// Shows the hovered cost item's translated description with amountInTranslation as QTY,
        /// and hides the shared tooltip panel when hover ends.
        /// </summary>
        private void OnOutcomeUIHoveredChangedCb(IHoverable _hoverable)
        {
            if (_hoverable.Hovered)
            {
                string translatedText = i18n.t((_hoverable as OutcomeItemUI).I18NHoverDescriptionKey, new string[] { "QTY", amountInTranslation.ToString() });
                TooltipPanel.Instance.ShowTranslated(translatedText);
            }
            else
            {
                TooltipPanel.Instance.Hide();
            }
        }

        /// <summary>
        /// Shows the new tag when this choice is itself new or leads to unseen sub-choices, and
        /// shows the count of those sub-choices when there is at least one.
        /// </summary>
        private void UpdateNewTagVisibility(DialogChoiceEntry _choiceEntry, DialogModel _dialogModel)
        {

            bool isNewChoiceDialog = !_dialogModel.WasChoiceAlreadyShown(_choiceEntry) && _choiceEntry.HasConditionOfType(DialogChoiceConditionType.Seen);
            int countSubUnseen = HasUnseenNewSubChoice(_choiceEntry, _dialogModel);
            bool isNewTag = isNewChoiceDialog || countSubUnseen > 0;
            if (isNewChoiceDialog)
            {
                // Marking the entry shown here means a later Init of the same entry no longer
                // treats the choice itself as new.
                _dialogModel.MarkEntryAsShown(_choiceEntry);
            }
            NewChoiceTag.SetActive(isNewTag);
            if(countSubUnseen > 0)
            {
                NewChoiceNumber.SetActive(true);
                newTagTextFieldUItranslate.text = countSubUnseen.ToString();
            }
            else
            {
                NewChoiceNumber.SetActive(false);
            }
        }
        /// <summary>
        /// Counts the choices under this choice's bookmark target that are Seen-gated, not yet
        /// shown and already fulfilled. Risky choices always return 0.
        /// </summary>
        private int HasUnseenNewSubChoice(DialogChoiceEntry _choiceEntry, DialogModel _dialogModel)
        {
            int countUnseenChildren = 0;
            if (_choiceEntry.Type != DialogChoiceEntryType.Risky)
            {
                DialogTrigger gotoBookmarkTrigger = _choiceEntry.GetFirstTriggerOfType(DialogTriggerType.GoToBookmark);
                string bookmarkTarget = (gotoBookmarkTrigger != null) ? gotoBookmarkTrigger.TriggerData : null;

                DialogEntry targetEntry = _dialogModel.GetDialogEntryFromBookmark(bookmarkTarget);
                // A non-risky choice must resolve to an entry; the assertion message includes the
                // bookmark, which is null when the choice has no GoToBookmark trigger.
                Assert.IsNotNull(targetEntry, "Choice bookmark target entry shoud never be null '" + bookmarkTarget + "'");
                var dialogChoices = _dialogModel.FillWithAllDialogChoiceEntries(targetEntry);

                foreach (var dialogChoice in dialogChoices)
                {
                    if (!_dialogModel.WasChoiceAlreadyShown(dialogChoice) && dialogChoice.HasConditionOfType(DialogChoiceConditionType.Seen)
                        && dialogChoice.GetFirstConditionOfType(DialogChoiceConditionType.Seen).IsFullfilled(GameState.CurrentRunState, _dialogModel.SeenTriggers))
                    {
                        countUnseenChildren++;
                    }
                }
            }
            return countUnseenChildren;

        }
        /// <summary>
        /// Returns the depth of the entry this choice leads to. A risky choice uses its win
        /// bookmark, and any other choice uses its first GoToBookmark trigger. A path starting with
        /// "0" gives 0, a target that has choices gives its segment count, and a target without
        /// choices gives this choice's own level.
        /// </summary>
        public int GetLevelToGo()
        {
            string bookmark;
            if (referenceEntry.Risky)
            {
                bookmark = referenceEntry.EndTriggers[0].GetWinFailBookmark(true);
            }
            else
            {
                bookmark = referenceEntry.FillWithTriggersOfType(DialogTriggerType.GoToBookmark)[0].TriggerData;
            }

            // For a bookmark such as "DIALOG_1.2.3#x" the path is "1.2.3", which splits into 3
            // segments.
            string[] code = GetDepthPath(bookmark).Split('.');

            DialogEntry targetEntry = dialogModel.GetDialogEntryFromBookmark(bookmark);
            var icf = dialogModel.FillWithAllDialogChoiceEntries(targetEntry);

            if (code[0] == "0")
            {
                return 0;
            }
            else if (icf.Count > 0)
            {
                return code.Length;
            }
            else
            {
                return GetLevel();
            }
        }
        /// <summary>
        /// Depth of the entry that contains this choice, taken from the parent's bookmark: 0 when
        /// the path starts with "0", otherwise the number of dot-separated segments.
        /// </summary>
        public int GetLevel()
        {
            string bookmark = referenceEntry.parentEntry.Bookmark;

            string[] code = GetDepthPath(bookmark).Split('.');


            if (code[0] == "0")
            {
                return 0;
            }

            return code.Length;

        }
        /// <summary>
        /// Removes every "DIALOG_" and everything from the first '#' on. For example
        /// "DIALOG_2.1#intro" becomes "2.1", and a null bookmark becomes an empty string.
        /// </summary>
        public string GetDepthPath(string _bookmark)
        {
            string converted = "" + (_bookmark ?? "").Replace("DIALOG_", "");
            if (converted.IndexOf("#") < 0)
                return converted;
            converted = converted.Replace(converted.Substring(converted.IndexOf("#"), converted.Length - converted.IndexOf("#")), "");

            return converted;
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button selects; right and middle clicks are ignored.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ClickView();
            }
        }
        void ClickView()
        {
            // Set before the event so hover handlers stop tweening and GetValidationAnimation
            // plays the validated highlight.
            isChoiceValidated = true;
            // One validation sound plays, chosen by priority: risky first, then conditional, then
            // plain.
            if (referenceEntry.Risky)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogRiskyChoiceValidated);
            }
            else if (referenceEntry.IsConditional)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogConditionalChoiceValidated);
            }
            else
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogChoiceValidated);
            }
            if (OnClicked != null)
            {
                OnClicked(this);
            }
        }

        /// <summary>
        /// For the clicked choice it flashes the background, turns a conditional choice's icon slot
        /// and text neutral, and runs the hide sequence at _delay after the flash starts. For every
        /// other choice it returns the hide sequence itself, delayed by _delay.
        /// </summary>
        public Tween GetValidationAnimation(float _delay)
        {
            Sequence sequence = DOTween.Sequence();

            if (isChoiceValidated)
            {
                sequence.Insert(0.0f, Background.DOColor(ValidatedChoiceBackgroundColor, DEFAULT_VALIDATION_ANIMATION_TIME));
                if (referenceEntry.IsConditional)
                {
                    Image condition = ConditionHolder.GetComponent<Image>();
                    sequence.Insert(0.0f, condition.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultNeutral, DEFAULT_VALIDATION_ANIMATION_TIME));
                    sequence.Insert(0.0f, choiceTextField.DOColor(GameConfig.Configuration.ColorsConfiguration.DefaultNeutral, DEFAULT_VALIDATION_ANIMATION_TIME));
                }

                // Hide(0) rebuilds apparitionSequence without a lead-in, so the nested insert at
                // _delay alone sets when the slide-out starts.
                Hide(0);
                sequence.Insert(_delay, apparitionSequence);
            }
            else
            {
                Hide(_delay);
                sequence = apparitionSequence;
            }
            return sequence;
        }
        void CleanHoverSequence()
        {
            if (hoverSequence != null && hoverSequence.IsActive())
            {
                hoverSequence.Kill();
            }
            hoverSequence = null;
        }
        /// <summary>
        /// Once the choice is validated, hovering only kills the running hover tween and changes
        /// neither colours nor sound.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            CleanHoverSequence();
            if (!isChoiceValidated)
            {
                hoverSequence = DOTween.Sequence();
                hoverSequence.Insert(0.0f, Stroked.DOFade(1, DEFAULT_TRANSITION_TIME));
                hoverSequence.Insert(0.0f, Background.DOColor(SelectedChoiceBackgroundColor, DEFAULT_TRANSITION_TIME));

                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.DialogChoiceHover);
            }
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            CleanHoverSequence();
            if (!isChoiceValidated)
            {
                hoverSequence = DOTween.Sequence();
                hoverSequence.Insert(0.0f, Stroked.DOFade(0, DEFAULT_TRANSITION_TIME));
                hoverSequence.Insert(0.0f, Background.DOColor(NonSelectChoiceBackgroundColor, DEFAULT_TRANSITION_TIME));
            }
        }

        private void NotifyOnAnimationFinished()
        {
            if (OnDialogChoiceViewAnimationFinished != null)
            {
                OnDialogChoiceViewAnimationFinished();
            }
        }

        /// <summary>
        /// Kills both tween sequences so neither keeps animating this view after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            CleanHoverSequence();
            CleanApparitionSequence();
        }
    }
}
