/*
 * Displays one deployable candidate (a squadron, an officer, or any other deployable, which is
 * handled as a weapon) as a clickable UI slot, either inside a dock or in a list outside the
 * docks. Init first calls DeInit, then subscribes to the candidate's events and its dock's events,
 * and DeInit removes those same subscriptions. Those events either trigger the full UpdateVisual
 * refresh or one type-specific refresh. Update also re-polls the time-driven parts every frame:
 * the loading bar, the officer timer, the weapon timer, the boost indicators and the interactable
 * state. The pointer handlers keep hover in sync both ways with the candidate and raise the
 * left-click or right-click event only when the matching CanLeftClick or CanRightClick check
 * passes.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.Tutorial;
using CryingSuns.UI;
using CryingSuns.UITools;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
    public partial class DeployableCandidateUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// The life gauge colour is picked from three bands of the life fraction: below 0.33 is
        /// danger, above 0.66 is positive, and anything in between, the bounds included, uses the
        /// broken colour. FIRST_TIER is also reused as the vertical offset ratio for the officer
        /// portrait.
        /// </summary>
        private const float FIRST_TIER = 0.33f;
        private const float SECOND_TIER = 0.66f;
        /// <summary>
        /// Seconds after the squadron's LastHealAt during which the being-healed indicator stays
        /// on. The hide coroutine waits this long plus 0.01 s.
        /// </summary>
        private const float HEAL_DELAY_BEFORE_DISABLE_INDIC = 0.5f;

        /// <summary>
        /// Inspector references. Several groups are toggled through transform.parent or
        /// parent.parent of these fields, so the prefab hierarchy layout must keep those nesting
        /// levels.
        /// </summary>
        [SerializeField] private UIGroupManager hoveredFeedback;
        [SerializeField] private UIGroupManager disabledFeedback;
        [SerializeField] private GameObject stunnedFeedback;
        [SerializeField] private GameObject alreadyDeployedFeedback;
        [SerializeField] private GameObject hasPendingActionFeedback;
        /// <summary>
        /// Receives the instantiated tier icon in Init. Its children are destroyed again in DeInit.
        /// </summary>
        [SerializeField] private RectTransform topLeftHolder;
        [SerializeField] private Image topRightInfo;
        /// <summary>
        /// For officers, the portrait is spawned as a child of this icon and the image itself is
        /// disabled. For other candidates, the sprite comes from GetIcon. Its colour is also driven
        /// by the wrecked state and by weapon readiness.
        /// </summary>
        [SerializeField] private Image deployableIcon;
        [SerializeField] private Image lifeGauge;
        [SerializeField] private Image lifeGaugeBorder;
        [SerializeField] private GameObject boostIndicator;
        [SerializeField] private GameObject downIndicator;
        [SerializeField] private Image officerTimerImage;
        [SerializeField] private Image weaponTimer;
        [SerializeField] private UIGroupManager weaponTimerIncrementFeedback;
        [SerializeField] private TMP_Text weaponTimerText;
        [SerializeField] private GameObject wreckedPart;
        [SerializeField] private CanvasGroup content;
        [SerializeField] private GameObject officerHurtIcon;
        [SerializeField] private GameObject emptyVisual;
        [SerializeField] private Image loadingIndicatorImage;
        [SerializeField] private Image loadingIndicatorIcon;
        [SerializeField] private Sprite deployingIcon;
        [SerializeField] private Sprite undeployingIcon;
        [SerializeField] private UIGroupManager damagedFeedback;
        [SerializeField] private UIGroupManager cannotActOverlay;
        [SerializeField] private Animator hurtFeedbackAnimator;
        [SerializeField] private GameObject officerDefaultImage;
        [SerializeField] private GameObject beingHealedIndicator;

        [SerializeField] public Transform allContent;
        /// <summary>
        /// Animator trigger that is fired on hurtFeedbackAnimator whenever a docked officer's life
        /// changes.
        /// </summary>
        public const string DEPLOYABLE_DAMAGED_FEEDBACK_TRIGGER = "damaged";
        [SerializeField] public Sprite automatedSprite;

        /// <summary>
        /// Set in Init. It falls back to weapon for any candidate that is neither an officer nor a
        /// squadron. DeInit relies on it to know which typed events to unsubscribe.
        /// </summary>
        private DeployableType deployableType;
        /// <summary>
        /// Null when the candidate is shown outside a dock. That makes HasLinkedDock false, Team
        /// none, and switches the click rules to the list variant.
        /// </summary>
        private DockUI dockUIOwner;
        /// <summary>
        /// Handle to the pending hide-heal coroutine, kept so a new heal check can stop it and
        /// restart the timer instead of stacking several coroutines.
        /// </summary>
        private Coroutine hideHealIndicCoroutine;

        public event UnityAction<DeployableCandidateUI> OnCandidateShouldBeRemoved;
        public event UnityAction<DeployableCandidateUI> OnCandidateLeftClick;
        public event UnityAction<DeployableCandidateUI> OnCandidateRightClick;
        public event UnityAction<DeployableCandidateUI> OnHoveredChanged;

        /// <summary>
        /// True while this slot shows its hover feedback. The guards in SetHovered and SetUnHovered
        /// rely on it to stop the two-way hover sync from looping.
        /// </summary>
        public bool Hovered { get; private set; }
        public AbstractDeployable DeployCandidate { get; private set; }
        public bool HasLinkedDock
        {
            get
            {
                // Both the owner and its Dock must exist. An owner with no Dock counts as
                // unlinked.
                return dockUIOwner != null && dockUIOwner.Dock != null;
            }
        }
        public Team Team
        {
            get
            {
                // Unlinked slots report Team.none, so they never match the player-only or
                // enemy-only branches for sounds, cursor or clicks.
                if (!HasLinkedDock)
                {
                    return Team.none;
                }
                return dockUIOwner.Dock.Team;
            }
        }
        public bool IsDamaged
        {
            get
            {
                if (!HasLinkedDock)
                {
                    return false;
                }
                return dockUIOwner.Dock.Damaged;
            }
        }

        /// <summary>
        /// Looked up with GetComponent on every access.
        /// </summary>
        public Tooltip Tooltip
        {
            get
            {
                return GetComponent<Tooltip>();
            }
        }

        /// <summary>
        /// Undoes every subscription made in Init, using deployableType to cast to the right type.
        /// It must run before the candidate is replaced, or the old candidate would keep calling
        /// into this slot.
        /// </summary>
        private void DeInit()
        {
            if (DeployCandidate != null)
            {
                DeployCandidate.OnDeployabilityChanged -= OnDeployabilityChangedCb;
                DeployCandidate.OnDeployableShouldBeRemoved -= OnDeployableShouldBeRemovedCb;

                switch (deployableType)
                {
                    case DeployableType.squadron:
                        (DeployCandidate as DeployableSquadron).OnLifeChanged -= OnSquadronLifeChangedCb;
                        (DeployCandidate as DeployableSquadron).DeployableState.OnWreckedChange -= OnSquadronWreckedChangeCb;
                        break;
                    case DeployableType.officer:
                        (DeployCandidate as DeployableOfficer).DeployableState.OnDamaged -= OnOfficerDamagedCb;
                        (DeployCandidate as DeployableOfficer).OnLifeChanged -= OnOfficerLifeChangedCb;
                        break;
                }

                DeployCandidate.OnHoveredChanged -= OnHoveredChangedCb;
                if (DeployCandidate is ISelectable)
                {
                    (DeployCandidate as ISelectable).OnHasActionPendingChanged -= OnHasActionPendingChangedCb;
                }
                // Clears the candidate's hover before the reference is dropped, so an unbound
                // candidate does not stay highlighted elsewhere.
                DeployCandidate.Hovered = false;
                DeployCandidate = null;
            }
            // By this point DeployCandidate is already null, so this only hides the healing
            // indicator and does not touch any squadron.
            RefreshHealingState(false);

            // The dock listeners are removed while dockUIOwner is still set, because
            // DeInitDockListeners reads it.
            if (HasLinkedDock)
            {
                DeInitDockListeners();
                dockUIOwner = null;
            }
            HierarchyTools.DestroyChildren(topLeftHolder);
            // With no candidate and no dock, the refresh hides the icon and the empty visual,
            // since Team is none.
            UpdateVisual();
        }

        /// <summary>
        /// Safe to call again on the same slot, because DeInit runs first. The dock is stored
        /// before the candidate so Team is already known when the officer branch chooses between
        /// the automated sprite and the portrait.
        /// </summary>
        public void Init(AbstractDeployable _deployCandidate, DockUI _dockUIOwner = null)
        {
            DeInit();

            dockUIOwner = _dockUIOwner;

            // Uses Unity's object truthiness, so a destroyed DockUI counts as absent here.
            if (dockUIOwner)
            {
                InitDockListeners();
                // Only player docks show the empty-slot visual. Enemy docks hide it.
                if (Team != Team.player)
                {
                    emptyVisual.gameObject.SetActive(false);
                }
            }

            if (_deployCandidate != null)
            {
                DeployCandidate = _deployCandidate;
                DeployCandidate.OnDeployabilityChanged += OnDeployabilityChangedCb;
                DeployCandidate.OnDeployableShouldBeRemoved += OnDeployableShouldBeRemovedCb;

                // The tier icon is optional. Nothing is spawned when the generic state returns no
                // prefab.
                PrefabDefinition tierIconPrefab = (DeployCandidate.DeployableGenericState).GetTierIconPrefab();
                if (tierIconPrefab != null)
                {
                    tierIconPrefab.InstantiateIn<IconPrefab>(topLeftHolder);
                }

                deployableType = DeployableType.weapon;
                if (DeployCandidate is DeployableOfficer)
                {
                    deployableType = DeployableType.officer;
                    DeployableOfficer officerCandidate = DeployCandidate as DeployableOfficer;
                    officerCandidate.DeployableState.OnDamaged += OnOfficerDamagedCb;
                    officerCandidate.OnLifeChanged += OnOfficerLifeChangedCb;

                    HierarchyTools.DestroyChildren(deployableIcon.transform);

                    // Only an enemy officer on an automated battleship gets automatedSprite.
                    // Without a Battlefield instance the portrait is always built.
                    bool isAutomatedBattleship = false;
                    if (Battlefield.Instance != null)
                    {
                        isAutomatedBattleship = Battlefield.Instance.GetBattleship(Team).BattleshipState.BattleshipDef.IsAutomated;
                    }
                    if ((Team == Team.enemy) & isAutomatedBattleship)
                    {
                        deployableIcon.sprite = automatedSprite;
                        deployableIcon.enabled = true;
                    }
                    else
                    {
                        deployableIcon.enabled = false;
                        // Spawns the officer's visual at half scale, then moves it down by 0.33 of
                        // its first child's rect height. For example, a height of 300 gives an
                        // anchored y of -99.
                        Component spawnOfficerGroup = officerCandidate.GetDefinition().InstantiateInCanvas(deployableIcon.transform);
                        spawnOfficerGroup.transform.localScale = Vector3.one * 0.5f;
                        float offsetGroup = spawnOfficerGroup.transform.GetChild(0).GetComponent<RectTransform>().rect.height * FIRST_TIER;
                        spawnOfficerGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -offsetGroup);
                    }
                }
                else if (DeployCandidate is DeployableSquadron)
                {
                    deployableType = DeployableType.squadron;
                    DeployableSquadron squadronCandidate = DeployCandidate as DeployableSquadron;
                    squadronCandidate.OnLifeChanged += OnSquadronLifeChangedCb;
                    squadronCandidate.DeployableState.OnWreckedChange += OnSquadronWreckedChangeCb;
                }

                // Pending-action feedback is wired only for candidates that implement ISelectable.
                if (DeployCandidate is ISelectable)
                {
                    (DeployCandidate as ISelectable).OnHasActionPendingChanged += OnHasActionPendingChangedCb;
                }
                DeployCandidate.OnHoveredChanged += OnHoveredChangedCb;
            }

            UpdateVisual();
        }

        private void InitDockListeners()
        {
            if (dockUIOwner.Dock != null)
            {
                dockUIOwner.Dock.OnActabilityChanged += OnActabilityChangeCb;
            }
        }

        private void DeInitDockListeners()
        {
            if (dockUIOwner.Dock != null)
            {
                dockUIOwner.Dock.OnActabilityChanged -= OnActabilityChangeCb;
            }
        }

        /// <summary>
        /// Full refresh, used after Init, DeInit and on deployability or actability changes. Each
        /// sub-updater handles a null candidate or a non-matching candidate type itself, so the
        /// calls below are all safe to make on an empty slot.
        /// </summary>
        public void UpdateVisual()
        {
            if (DeployCandidate == null)
            {
                deployableIcon.gameObject.SetActive(false);

                // Team is player only when a dock is linked, so dockUIOwner.Dock is non-null
                // inside this branch.
                if (Team == Team.player)
                {
                    officerDefaultImage.SetActive(false);
                    emptyVisual.gameObject.SetActive(true);

                    if (dockUIOwner.Dock != null)
                    {
                        // An empty support dock of any of the three kinds also shows the default
                        // officer image.
                        if (dockUIOwner.Dock.dockType == DockType.supportHull
                            || dockUIOwner.Dock.dockType == DockType.supportSquadron
                            || dockUIOwner.Dock.dockType == DockType.supportWeapon)
                        {
                            officerDefaultImage.SetActive(true);
                        }
                    }
                }
                else
                {
                    emptyVisual.gameObject.SetActive(false);
                }
            }
            else
            {
                deployableIcon.gameObject.SetActive(true);
                // Officers keep the portrait or automated sprite set up in Init, so their sprite
                // is not overwritten here.
                if (!(DeployCandidate is DeployableOfficer))
                {
                    deployableIcon.sprite = DeployCandidate.GetIcon();
                }
                emptyVisual.gameObject.SetActive(false);
            }

            // The already-deployed marker appears only on list slots (no owning dock) whose
            // candidate sits in some dock.
            bool alreadyDeployed = DeployCandidate != null && DeployCandidate.LinkedDock != null;
            bool isNotInDocks = dockUIOwner == null;

            alreadyDeployedFeedback.SetActive(isNotInDocks && alreadyDeployed);

            UpdateLoadingBar();
            UpdateInteractableState();
            UpdateTopRightInfo();
            // The squadron refresh hides the shared life gauge group for non-squadrons. The
            // officer refresh that follows turns it back on for officers, so this order matters.
            UpdateSquadronSpecifics();
            UpdateOfficerSpecifics();
            UpdateWeaponSpecifics();
            UpdateTooltipKeys();
            UpdateBoostVisual();

            // This reflects the dock's damaged state, not the candidate's.
            if (IsDamaged)
            {
                damagedFeedback.Show();
            }
            else
            {
                damagedFeedback.Hide(0);
            }
        }

        private void UpdateTopRightInfo()
        {
            if (DeployCandidate is DeployableSquadron)
            {
                DeployableSquadron squadron = DeployCandidate as DeployableSquadron;

                // Squadrons show their type icon tinted with their team colour. Every other
                // candidate hides this corner.
                topRightInfo.sprite = squadron.Type.IconSprite();
                topRightInfo.color = squadron.Team.GetTeamColor();
                topRightInfo.gameObject.SetActive(true);
            }
            else if (DeployCandidate is DeployableOfficer)
            {
                topRightInfo.gameObject.SetActive(false);
            }
            else
            {
                topRightInfo.gameObject.SetActive(false);
            }
        }

        private void OnHasActionPendingChangedCb(ISelectable _deployable)
        {
            // Reads the flag from the bound candidate rather than from the sender argument.
            hasPendingActionFeedback.SetActive((DeployCandidate as ISelectable).HasPendingAction);
        }

        private void OnSquadronLifeChangedCb(ISquadron _Squadron, float _newLife)
        {
            UpdateSquadronSpecifics();
        }

        private void OnSquadronWreckedChangeCb(SquadronState _squadronState)
        {
            UpdateSquadronSpecifics();
        }

        private void OnOfficerDamagedCb(OfficerState _officerState)
        {
            UpdateOfficerSpecifics();
        }

        private void OnOfficerLifeChangedCb(IOfficer _officer, float _deltaLife)
        {
            // The delta is not inspected, so any life change of a docked officer fires the hurt
            // animation.
            UpdateOfficerSpecifics();

            if (DeployCandidate.LinkedDock != null)
            {
                hurtFeedbackAnimator.SetTrigger(DEPLOYABLE_DAMAGED_FEEDBACK_TRIGGER);
            }
        }

        private void OnActabilityChangeCb(Dock _dock)
        {
            // Any change in the dock's ability to act can flip the overlay or the click rules, so
            // a full refresh is done.
            UpdateVisual();
        }

        private void OnHoveredChangedCb(IHoverable _hoverable)
        {
            // The candidate's hover drives this slot. Since SetHovered and SetUnHovered set
            // Hovered before writing back to the candidate, the echo stops there.
            if (_hoverable.Hovered)
            {
                SetHovered();
            }
            else
            {
                SetUnHovered();
            }
        }

        private void OnDeployableShouldBeRemovedCb(AbstractDeployable _deployable)
        {
            // Only forwards the request. Whoever listens decides whether to remove or rebind this
            // slot.
            if (OnCandidateShouldBeRemoved != null)
            {
                OnCandidateShouldBeRemoved.Invoke(this);
            }
        }

        private void OnDeployabilityChangedCb(AbstractDeployable _deployable)
        {
            UpdateVisual();
        }

        /// <summary>
        /// Right-click is only for player docks that hold a candidate. It is allowed when the dock
        /// is deploying or deployed and can undeploy, or when it is undeploying and can deploy
        /// again.
        /// </summary>
        public bool CanRightClick()
        {
            if (HasLinkedDock)
            {
                if (Team != Team.player)
                {
                    return false;
                }
                bool isDeployable = dockUIOwner.Dock.IsDeployingOrDeployed && dockUIOwner.Dock.CanUnDeploy();
                bool isGoingToDeploy = dockUIOwner.Dock.State == DockState.undeploying && dockUIOwner.Dock.CanDeploy(false);
                return DeployCandidate != null && (isDeployable || isGoingToDeploy);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inside a player dock: an empty slot follows the dock's CanDeploy, an officer is always
        /// clickable, and any other candidate follows CanAct. In a list, an empty slot, an officer
        /// or a deployable candidate is clickable.
        /// </summary>
        public bool CanLeftClick()
        {
            if (HasLinkedDock)
            {
                if (Team != Team.player)
                {
                    return false;
                }

                if (DeployCandidate == null)
                {
                    return dockUIOwner.CanDeploy;
                }
                else if (DeployCandidate is DeployableOfficer)
                {
                    return true;
                }

                return dockUIOwner.CanAct;
            }
            else
            {
                return DeployCandidate == null || (DeployCandidate.CanDeploy() || DeployCandidate is DeployableOfficer);
            }

        }

        private void UpdateInteractableState()
        {
            // Outside a fight every slot looks selectable, whatever the click rules say.
            if (CanLeftClick() || !GameState.IsInFight)
            {
                SetSelectable();
            }
            else
            {
                SetUnSelectable();
            }
        }

        /// <summary>
        /// Docked slots fade the can't-act overlay. List slots restore full alpha and hide the
        /// disabled feedback instead.
        /// </summary>
        private void SetSelectable()
        {
            if (HasLinkedDock)
            {
                cannotActOverlay.Hide(0f, _duration: GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            }
            else
            {
                content.alpha = 1;
                disabledFeedback.InstantHide();
            }
        }

        /// <summary>
        /// In a list, an out-of-combat candidate shows the disabled feedback. Any other candidate
        /// is dimmed to half alpha.
        /// </summary>
        public void SetUnSelectable()
        {
            if (HasLinkedDock)
            {
                cannotActOverlay.Show(-1f, _duration: GameConfig.Configuration.TimingsConfiguration.FadeInDefault);
            }
            else
            {
                if (DeployCandidate.DeployableGenericState.IsOutOfCombat)
                {
                    disabledFeedback.Show();
                }
                else
                {
                    content.alpha = 0.5f;
                    disabledFeedback.InstantHide();
                }
            }
        }

        /// <summary>
        /// Hovered is set before the candidate is updated, so the OnHoveredChanged echo from the
        /// candidate finds the slot already hovered and does nothing more.
        /// </summary>
        public void SetHovered()
        {
            if (!Hovered)
            {
                var timingConfiguration = GameConfig.Configuration.TimingsConfiguration;
                hoveredFeedback.Show(0, timingConfiguration.HoverInfoShow);
                Hovered = true;

                // Writes back only when the candidate's flag differs, which avoids a redundant
                // change notification.
                IHoverable hoverable = DeployCandidate;
                if (hoverable != null && !hoverable.Hovered)
                {
                    hoverable.Hovered = true;
                }

                if (OnHoveredChanged != null)
                {
                    OnHoveredChanged(this);
                }
            }
        }

        /// <summary>
        /// Mirror of SetHovered: Hovered is cleared first so the candidate's echo finds nothing
        /// left to undo.
        /// </summary>
        public void SetUnHovered()
        {
            if (Hovered)
            {
                var timingConfiguration = GameConfig.Configuration.TimingsConfiguration;
                hoveredFeedback.Hide(0, timingConfiguration.HoverInfoHide);
                Hovered = false;

                IHoverable hoverable = DeployCandidate;
                if (hoverable != null && hoverable.Hovered)
                {
                    hoverable.Hovered = false;
                }

                if (OnHoveredChanged != null)
                {
                    OnHoveredChanged(this);
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetHovered();
            // Player slots play the dock hover sound and switch to the clickable cursor. Other
            // slots play the generic toggle sound only.
            if (Team == Team.player)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dock_Hover_On);
            }
            else
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.UI_Toggle_Light);
            }
            if (Team == Team.player)
            {
                MouseFeedback.Instance.SetCursor(GameConfig.Configuration.CursorsConfiguration.ClickableCursor);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit always plays the hover-off sound and resets the cursor, whatever the team.
            SetUnHovered();
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dock_Hover_Off);
            MouseFeedback.Instance.ResetTextAndCursor();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // A click only counts when it is allowed and something is listening. Otherwise the
                // impossible-click sound plays, even if the click rule alone would pass.
                if (CanLeftClick() && OnCandidateLeftClick != null)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dock_Click);
                    MouseFeedback.Instance.SetCursor(GameConfig.Configuration.CursorsConfiguration.ClickedCursor);
                    OnCandidateLeftClick(this);
                }
                else
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dock_Click_Impossible);
                }
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                if (CanRightClick() && OnCandidateRightClick != null)
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dock_Click);
                    MouseFeedback.Instance.SetCursor(GameConfig.Configuration.CursorsConfiguration.ClickedCursor);
                    OnCandidateRightClick(this);
                }
                else
                {
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dock_Click_Impossible);
                }
            }
        }

        /// <summary>
        /// Shared by a wrecked squadron and a damaged officer: it shows the wreck overlay and tints
        /// the icon with the broken colour.
        /// </summary>
        private void SetWrecked()
        {
            wreckedPart.SetActive(true);
            deployableIcon.color = GameConfig.Configuration.ColorsConfiguration.DefaultBroken;
        }

        private void SetNotWrecked()
        {
            wreckedPart.SetActive(false);
            deployableIcon.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
        }

        /// <summary>
        /// The fill shows the current life fraction and the border shows the reachable maximum
        /// fraction. For example, a fill of 0.2 gives danger, 0.5 the broken colour and 0.7
        /// positive. The border uses the same colour darkened by 0.7.
        /// </summary>
        private void UpdateLifeGauge(float _fillPercent, float _maxPercent = 1.0f)
        {
            lifeGauge.fillAmount = _fillPercent;
            lifeGaugeBorder.fillAmount = _maxPercent;

            Color lifeColor;
            if (_fillPercent > SECOND_TIER)
            {
                lifeColor = GameConfig.Configuration.ColorsConfiguration.DefaultPositive;
            }
            else if (_fillPercent < FIRST_TIER)
            {
                lifeColor = GameConfig.Configuration.ColorsConfiguration.DefaultDanger;
            }
            else
            {
                lifeColor = GameConfig.Configuration.ColorsConfiguration.DefaultBroken;
            }
            lifeGauge.color = lifeColor;
            lifeGaugeBorder.color = lifeColor.EDarken(0.7f);
        }

        /// <summary>
        /// Runs on every squadron refresh. For example, with LastHealAt at 10.0 and the current
        /// time at 10.3, the elapsed 0.3 s is within 0.5 s, so the indicator turns on and a recheck
        /// is scheduled. Each recheck calls this again, so repeated heals keep the indicator lit.
        /// </summary>
        private void CheckSquadronHeal(DeployableSquadron _squadron)
        {
            if (hideHealIndicCoroutine != null)
            {
                StopCoroutine(hideHealIndicCoroutine);
                hideHealIndicCoroutine = null;
            }

            float elapsedTimeSinceLastHeal = (Time.time - _squadron.LastHealAt);
            if (elapsedTimeSinceLastHeal > HEAL_DELAY_BEFORE_DISABLE_INDIC)
            {
                RefreshHealingState(false);
                return;
            }

            RefreshHealingState(true);
            // StartCoroutine cannot run on an inactive object. An inactive slot keeps the
            // indicator until its next refresh.
            if (isActiveAndEnabled)
            {
                hideHealIndicCoroutine = StartCoroutine(HideHealFeedbackAfterADelay());
            }
        }

        private IEnumerator HideHealFeedbackAfterADelay()
        {
            // The extra 0.01 s makes the elapsed time exceed the threshold when the recheck runs.
            yield return new WaitForSeconds(HEAL_DELAY_BEFORE_DISABLE_INDIC + 0.01f);

            RefreshHealingState(false);
            UpdateSquadronSpecifics();
        }

        /// <summary>
        /// Unity stops running coroutines on disable, so the handle is dropped and the indicator is
        /// turned off here.
        /// </summary>
        private void OnDisable()
        {
            if (hideHealIndicCoroutine != null)
            {
                RefreshHealingState(false);
                hideHealIndicCoroutine = null;
            }
        }

        /// <summary>
        /// Sets the healing flag on the deployable squadron and, when it is deployed, on the
        /// spawned squadron too, so both agree with the indicator.
        /// </summary>
        public void RefreshHealingState(bool _healing)
        {
            beingHealedIndicator.SetActive(_healing);

            var deployableSquadron = DeployCandidate as DeployableSquadron;
            if (deployableSquadron != null)
            {
                deployableSquadron.Healing = _healing;

                if (deployableSquadron.HasSquadronDeployed)
                {
                    deployableSquadron.Squadron.Healing = _healing;
                }
            }
        }

        private void UpdateSquadronSpecifics()
        {
            var deployableSquadron = DeployCandidate as DeployableSquadron;
            GameObject lifeGaugesGroup = lifeGaugeBorder.transform.parent.gameObject;
            if (deployableSquadron != null)
            {
                lifeGaugesGroup.SetActive(true);

                // Both fractions are taken against LifeMax. For example, Life 30, CurrentMaxLife
                // 80 and LifeMax 100 give a fill of 0.3 (danger band) and a border of 0.8.
                UpdateLifeGauge(deployableSquadron.Life / deployableSquadron.LifeMax, deployableSquadron.CurrentMaxLife / deployableSquadron.LifeMax);
                CheckSquadronHeal(deployableSquadron);
                if (deployableSquadron.DeployableState.Wrecked)
                {
                    SetWrecked();
                }
                else
                {
                    SetNotWrecked();
                }
            }
            else
            {
                RefreshHealingState(false);
                lifeGaugesGroup.SetActive(false);
                wreckedPart.SetActive(false);
            }
        }

        /// <summary>
        /// Squadrons show boost, down and (when deployed) deactivated indicators. Weapons tint
        /// their timer instead, and boosted takes priority over down.
        /// </summary>
        private void UpdateBoostVisual()
        {
            ColorsConfiguration colorsCfg = GameConfig.Configuration.ColorsConfiguration;

            var deployableSquadron = DeployCandidate as DeployableSquadron;
            if (deployableSquadron != null)
            {
                boostIndicator.SetActive(deployableSquadron.IsBoosted);
                downIndicator.SetActive(deployableSquadron.IsDown);
                if (deployableSquadron.HasSquadronDeployed)
                {
                    stunnedFeedback.SetActive(deployableSquadron.Squadron.IsDeactivated);
                }
                else
                {
                    stunnedFeedback.SetActive(false);
                }
            }
            else
            {
                boostIndicator.SetActive(false);
                downIndicator.SetActive(false);
                stunnedFeedback.SetActive(false);
            }

            var deployableWeapon = DeployCandidate as DeployableWeapon;
            if (deployableWeapon != null)
            {
                if (deployableWeapon.IsBoosted)
                {
                    weaponTimer.color = colorsCfg.DefaultPositive;
                    weaponTimerIncrementFeedback.GetComponent<Image>().color = colorsCfg.DefaultPositive.EDarken(0.5f);
                }
                else if (deployableWeapon.IsDown)
                {
                    weaponTimer.color = colorsCfg.DefaultNegative;
                    weaponTimerIncrementFeedback.GetComponent<Image>().color = colorsCfg.DefaultNegative.EDarken(0.5f);
                }
                else
                {
                    weaponTimer.color = colorsCfg.DefaultNeutral;
                    weaponTimerIncrementFeedback.GetComponent<Image>().color = colorsCfg.DefaultNeutral.EDarken(0.5f);
                }
            }
        }

        /// <summary>
        /// Called from Update every frame, and only active for a weapon in a dock during the Fight
        /// scene.
        /// </summary>
        private void UpdateWeaponSpecifics()
        {
            var deployableWeapon = DeployCandidate as DeployableWeapon;
            if (deployableWeapon != null && (GameState.MainScene == SceneName.Fight && HasLinkedDock))
            {
                if (deployableWeapon.Weapon.WasIncrementedRecently(1f))
                {
                    weaponTimerIncrementFeedback.Show(-1);
                }
                else
                {
                    weaponTimerIncrementFeedback.Hide(0);
                }

                if (deployableWeapon.Weapon.IsReadyToFire())
                {
                    // The ready branch hides the timer's group just below, so on the next frame
                    // activeInHierarchy is false. The sound, tutorial and notification therefore
                    // fire once per transition to ready.
                    if (HasLinkedDock && weaponTimer.gameObject.activeInHierarchy)
                    {
                        if (Team == Team.player)
                        {
                            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightWeaponReadyToFireAfterCooldown);

                            TutorialController.TryStartTutorial(TutorialKey.weapon_ready, 0);
                            if (Battlefield.HasInstance)
                            {
                                Battlefield.Instance.RequireNotification(NotificationType.WeaponLoaded);
                            }
                        }
                        else
                        {
                            if (Battlefield.HasInstance)
                            {
                                Battlefield.Instance.RequireNotification(NotificationType.WeaponLoadedEnemy);
                            }
                        }
                    }

                    // A ready weapon shows "0", hides the countdown group, sets the fill to its
                    // 0.75 cap and tints the icon with its team colour.
                    weaponTimerText.text = "0";
                    weaponTimer.transform.parent.parent.gameObject.SetActive(false);
                    weaponTimer.fillAmount = 0.75f;
                    deployableIcon.color = DeployCandidate.Team.GetTeamColor();
                }
                else
                {
                    string _text = "";
                    // Remaining seconds: under 10 the value is shown with one decimal, e.g. 7.25
                    // becomes "7.3". From 10 up it is formatted with ERoundStr(0).
                    float toGoTime = (deployableWeapon.ActionDelay - deployableWeapon.ActionTimer);
                    if (toGoTime < 10)
                    {
                        _text = toGoTime.ToString("0.0");
                    }
                    else
                    {
                        _text = toGoTime.ERoundStr(0);
                    }

                    weaponTimerText.text = _text;
                    weaponTimer.transform.parent.parent.gameObject.SetActive(true);
                    // The fill is capped at 0.75 of the image. For example, an ActionPercent of
                    // 0.5 gives 0.375.
                    weaponTimer.fillAmount = deployableWeapon.ActionPercent * 0.75f;
                    deployableIcon.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
                }
            }
            else
            {
                // When no weapon is docked in a fight, the timer is cleared and its group hidden.
                weaponTimerIncrementFeedback.Hide(0);

                weaponTimerText.text = "";
                weaponTimer.fillAmount = 0f;
                weaponTimer.transform.parent.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The hurt icon is always switched off here. The life fractions are taken against the
        /// definition's Life: Life 4, LifeMax 8 and a definition Life of 10 give a fill of 0.4
        /// (middle band) and a border of 0.8.
        /// </summary>
        private void UpdateOfficerSpecifics()
        {
            var deployableOfficer = DeployCandidate as DeployableOfficer;
            GameObject officerTimersGroup = officerTimerImage.transform.parent.gameObject;
            GameObject lifeGaugesGroup = lifeGaugeBorder.transform.parent.gameObject;

            officerHurtIcon.SetActive(false);

            if (deployableOfficer != null)
            {
                lifeGaugesGroup.SetActive(true);

                UpdateLifeGauge(deployableOfficer.Life / deployableOfficer.GetDefinition().Life, deployableOfficer.LifeMax / deployableOfficer.GetDefinition().Life);
                if (deployableOfficer.DeployableState.Damaged)
                {
                    SetWrecked();
                }
                else
                {
                    SetNotWrecked();
                }

                officerTimersGroup.SetActive(true);
                // The action timer only fills while the officer sits in a dock. Otherwise it shows
                // empty.
                if (deployableOfficer.LinkedDock != null)
                {
                    officerTimerImage.fillAmount = deployableOfficer.ActionPercent;
                }
                else
                {
                    officerTimerImage.fillAmount = 0f;
                }
            }
            else
            {
                officerTimersGroup.SetActive(false);
            }
        }

        private void OnTakingDamages(HexCellObject _object, float _damagedReceived)
        {
            // Refreshes the squadron gauge and the wreck state when damage is reported.
            UpdateSquadronSpecifics();
        }

        /// <summary>
        /// The bar is shown only while the candidate's dock is deploying or undeploying, and it
        /// fills with that dock's TimerPercent. The icon tells the two directions apart.
        /// </summary>
        private void UpdateLoadingBar()
        {
            bool loadingInProgress = false;
            if (DeployCandidate != null && DeployCandidate.LinkedDock != null)
            {
                if (DeployCandidate.LinkedDock.State == DockState.deploying)
                {
                    loadingIndicatorImage.fillAmount = DeployCandidate.LinkedDock.TimerPercent;
                    loadingInProgress = true;
                    loadingIndicatorIcon.sprite = deployingIcon;
                }
                else if (DeployCandidate.LinkedDock.State == DockState.undeploying)
                {
                    loadingIndicatorImage.fillAmount = DeployCandidate.LinkedDock.TimerPercent;
                    loadingInProgress = true;
                    loadingIndicatorIcon.sprite = undeployingIcon;

                    // Near the end of an undeploy, the candidate's hover is cleared so it does not
                    // stay highlighted once it leaves the dock.
                    if (DeployCandidate.LinkedDock.TimerPercent <= 0.01f)
                    {
                        DeployCandidate.Hovered = false;
                    }
                }
            }
            loadingIndicatorImage.transform.parent.parent.gameObject.SetActive(loadingInProgress);
        }

        /// <summary>
        /// Polls the parts that change with time. Squadron life, the top-right icon, tooltips and
        /// the damaged feedback are not polled here and rely on events or UpdateVisual.
        /// </summary>
        public void Update()
        {
            UpdateLoadingBar();
            UpdateOfficerSpecifics();
            UpdateWeaponSpecifics();
            UpdateBoostVisual();
            UpdateInteractableState();
        }

        public void HideToolTip()
        {
            Tooltip.HideToolTip();
        }

        private void OnDestroy()
        {
            // Unsubscribes first, so the candidate and the dock no longer call into this destroyed
            // slot, then hides any open tooltip.
            DeInit();

            HideToolTip();
        }
    }
}
