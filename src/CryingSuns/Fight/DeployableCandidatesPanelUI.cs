/*
 * Lists the deployable candidates of one dock as a grid of placeholder cells, animates the panel
 * open and closed with DOTween, and reports the player's choice. Show clears the old cells, binds
 * the dock, builds and sorts new cells in UpdateFromDock, then sizes and animates the panel and
 * moves it next to the dock. Hide unbinds the dock, clears DockUI and shrinks the panel after the
 * cells fade out in reverse order. The cells stay in candidateUIHolders until the next Show
 * destroys them. Clicks on a candidate come back through SelectCandidate, which either raises
 * OnCandidateSelectedForDock or sends an event to the dock's state machine, and then hides the
 * panel.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UITools;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Holds the cells of at most one dock at a time; DockUI is that dock while the panel is shown
    /// and null after Hide.
    /// </summary>
    public class DeployableCandidatesPanelUI : MonoBehaviour
    {
        [SerializeField]
        float openedHeightFight = 187f;
        [SerializeField]
        float openedHeightCC = 147f;

        [SerializeField]
        Transform candidateUIHolderTransform;
        [SerializeField]
        GridLayoutGroup holderLayout;

        [SerializeField]
        GameObject candidateUIPrefab;
        [SerializeField]
        UIGroupManager dockPlaceHolderUIPrefab;
        [SerializeField]
        UIGroupManager warningMessage;

        /// <summary>
        /// When set, MaxRow keeps the grid's constraint count from the inspector; otherwise it uses
        /// dockGroupMaxGroup, which UpdateFromDock sets per deployable type.
        /// </summary>
        [SerializeField]
        bool fixedMaxRow;

        /// <summary>
        /// Starts at 4; UpdateFromDock overwrites it for squadrons, weapons and officers (officers
        /// get 1).
        /// </summary>
        int dockGroupMaxGroup = 4;

        
        /// <summary>
        /// Width of the collapsed panel; its collapsed height is 0.
        /// </summary>
        [SerializeField]
        float initialWidth = 120f;

        /// <summary>
        /// Minimum number of cells built even when there are fewer candidates. UpdateFromDock
        /// overwrites it for the three handled deployable types, so the inspector value only lasts
        /// for other types.
        /// </summary>
        [SerializeField]
        int minHangarPlaces = 8;

        public PlayerStatus.BattleshipState CurrentBattleshipState => GameState.CurrentRunState.PlayerState.Battleship;

        public DockUI DockUI { get; private set; }

        private float OpenedHeight
        {
            get
            {
                switch (GameState.MainScene)
                {
                    case SceneName.Fight:
                        return openedHeightFight;
                    case SceneName.CrewConfigurer:
                    default:
                        return openedHeightCC;
                }
            }
        }
        
        /// <summary>
        /// Becomes the grid's constraintCount in ComputePanelSizes. That count drives the panel
        /// height, while the computed rowCount drives its width.
        /// </summary>
        private int MaxRow
        {
            get
            {
                if (fixedMaxRow)
                {
                    return holderLayout.constraintCount;
                }
                else
                {
                    return dockGroupMaxGroup;
                }
            }
        }

        /// <summary>
        /// The holder's RectTransform, not this component's, is the one that gets resized.
        /// </summary>
        private RectTransform PanelRectTransform
        {
            get
            {
                return candidateUIHolderTransform as RectTransform;
            }
        }

        /// <summary>
        /// Only one panel tween runs at a time; ClearPanelAnimation kills the previous one before a
        /// new one is built.
        /// </summary>
        private Sequence panelAnimation;

        /// <summary>
        /// One entry per grid cell, filled or empty, in sorted candidate order; filled cells come
        /// first.
        /// </summary>
        private List<UIGroupManager> candidateUIHolders = new List<UIGroupManager>();

        /// <summary>
        /// Both sizes are rebuilt by ComputePanelSizes at the start of each transition.
        /// </summary>
        private Vector2 openPanelSize;
        private Vector2 closedPanelSize;

        public event UnityAction OnHiddingOrHidden;
        public event UnityAction<DeployableCandidatesPanelUI> OnShowingOrShown;
        public event UnityAction<AbstractDeployable, DockUI> OnCandidateSelectedForDock;
        public event UnityAction<DeployableCandidateUI> OnCandidateHoveredChanged;

        /// <summary>
        /// True from Show until Hide; Hide returns at once while it is false, so it does nothing
        /// twice in a row.
        /// </summary>
        public bool ShownOrShowing { get; private set; }

        /// <summary>
        /// ShownOrShowing is set to true first so that Hide(0) does not return early. A zero
        /// duration snaps the holder to its closed size and plays no sound.
        /// </summary>
        public void Init()
        {
            ShownOrShowing = true;
            Hide(0f);

            if (warningMessage != null)
            {
                warningMessage.InstantHide(false);
            }
        }

        /// <summary>
        /// If the dock can already deploy, the click goes to the dock UI and the panel is not
        /// opened; otherwise the panel flips between shown and hidden.
        /// </summary>
        public void Toggle(DockUI _refDockUI)
        {
            if (_refDockUI.Dock.CanDeploy(true))
            {
                _refDockUI.ClickLeft();
            }
            else if (ShownOrShowing)
            {
                Hide(0.5f);
            }
            else
            {
                Show(_refDockUI, 0.5f);
            }
        }
        
        /// <summary>
        /// Subscribes ClosePanelIfNecessary to the dock's deployability change; Hide removes that
        /// subscription.
        /// </summary>
        public void SetAvailableDock(DockUI _refDockUI)
        {
            DockUI = _refDockUI;
            if (DockUI != null)
            {
                DockUI.Dock.OnDeployabilityChange += ClosePanelIfNecessary;
            }
        }


        /// <summary>
        /// The order matters. The old cells are cleared before new ones are built. DockUI is bound
        /// before UpdateFromDock reads it. The transition runs after the cells exist because the
        /// panel sizes depend on how many there are. ReplacePanel runs last and needs DockUI to be
        /// set.
        /// </summary>
        public void Show(DockUI _fromDockUI, float _duration = 0.5f)
        {
            ClearCandidateUIs();

            ShownOrShowing = true;
            SetAvailableDock(_fromDockUI);
            UpdateFromDock();

            ShowTransition(_duration);
            WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dock_Hangar_Open);

            OnShowingOrShown?.Invoke(this);

            ReplacePanel();
        }

        /// <summary>
        /// GetWorldCorners fills corners in the order bottom-left, top-left, top-right,
        /// bottom-right, so index 2 pins the panel to the top-right of the dock's parent (weapon,
        /// radar) or grandparent (support hull). A fixed pixel offset is then applied. Other dock
        /// types leave the position unchanged.
        /// </summary>
        public void ReplacePanel()
        {
            var corners = new Vector3[4];
            switch (DockUI.Dock.dockType)
            {
                case DockType.weapon:
                case DockType.radar:
                    {
                        RectTransform parentHolder = DockUI.transform.parent as RectTransform;
                        parentHolder.GetWorldCorners(corners);
                        transform.position = corners[2];
                        (transform as RectTransform).anchoredPosition += new Vector2(-12f, 3f);
                    }
                    break;
                case DockType.supportHull:
                    {
                        RectTransform parentHolder = DockUI.transform.parent.parent as RectTransform;
                        parentHolder.GetWorldCorners(corners);
                        transform.position = corners[2];
                        (transform as RectTransform).anchoredPosition += new Vector2(-20f, -5f);
                    }
                    break;
            }
        }

        /// <summary>
        /// Closes the panel as soon as the bound dock reports it can deploy no more.
        /// </summary>
        void ClosePanelIfNecessary(Dock _dock)
        {
            if (_dock.CanDeploy(true) == false)
            {
                Hide(0.5f);
            }
        }

        /// <summary>
        /// Copies the candidates into a pooled list so that sorting does not reorder the dock's own
        /// list; the list is returned to the pool at the end.
        /// </summary>
        public void UpdateFromDock()
        {
            var allCandidates = PoolList<AbstractDeployable>.Reserve();
            allCandidates.AddRange(DockUI.Dock.deployableCandidates);

            switch (DockUI.Dock.deployableType)
            {
                case DeployableType.squadron:
                    System.Comparison<AbstractDeployable> comp = new System.Comparison<AbstractDeployable>(SortSquadrons);
                    minHangarPlaces = CurrentBattleshipState.MaxSquadronsHangarCapacity;
                    dockGroupMaxGroup = GameState.PlayerState.Battleship.BattleshipDef.MaxSquadronDockCount;
                    allCandidates.Sort(comp);
                    break;
                case DeployableType.weapon:
                    minHangarPlaces = CurrentBattleshipState.MaxWeaponsHangarCapacity;
                    dockGroupMaxGroup = GameState.PlayerState.Battleship.BattleshipDef.MaxWeaponDockCount;
                    var comp2 = new System.Comparison<AbstractDeployable>(SortWeapons);
                    allCandidates.Sort(comp2);
                    break;
                case DeployableType.officer:
                    minHangarPlaces = 5;
                    dockGroupMaxGroup = 1;
                    break;
            }

            // With 3 candidates and minHangarPlaces 8, eight cells are built: three with a
            // candidate and five empty.
            var numberOfHolder = Mathf.Max(allCandidates.Count, minHangarPlaces);
            for (int i = 0; i < numberOfHolder; i++)
            {
                var holder = Instantiate(dockPlaceHolderUIPrefab, candidateUIHolderTransform);
                if (i < allCandidates.Count)
                {
                    var candidate = allCandidates[i];
                    GameObject candidateGO = Instantiate(candidateUIPrefab, holder.transform);
                    candidateGO.name = "DockCandidate: " + candidate.Name;

                    DeployableCandidateUI candidateUI = candidateGO.GetComponent<DeployableCandidateUI>();   
                    candidateUI.name = $"CandidateUI for: {candidate.Name} ({DockUI.Dock.Team})";

                    candidateUI.Init(candidate, null);
                    candidateUI.OnCandidateLeftClick += SelectCandidate;
                    candidateUI.OnCandidateShouldBeRemoved += OnCandidateShouldBeRemovedCb;
                    candidateUI.OnHoveredChanged += OnCandidateUIHoveredCb;
                }

                candidateUIHolders.Add(holder);
                // Cells start hidden; DisplayCandidates reveals them once the first part of the
                // opening tween completes.
                holder.InstantHide(false);
            }

            PoolList<AbstractDeployable>.Free(allCandidates);
        }

        /// <summary>
        /// Orders by Type first and then by the last three characters of the name; tier only breaks
        /// ties. The type and suffix part is multiplied by 100, so it outweighs the tier part
        /// unless tiers differ by 10 or more. Example: same type and suffix, tiers 2 and 1 give 0 +
        /// 10, so a sorts after b. Names need at least three characters.
        /// </summary>
        int SortSquadrons(AbstractDeployable _a, AbstractDeployable _b)
        {
            DeployableSquadron a = _a as DeployableSquadron;
            DeployableSquadron b = _b as DeployableSquadron;

            string letterA = a.Name.Substring(a.Name.Length - 3);
            string letterB = b.Name.Substring(b.Name.Length - 3);

            int value = ((int)a.Type - (int)b.Type) * 10 + letterA.CompareTo(letterB);
            int race = a.Tier - b.Tier;
            return value * 100 + race * 10;
        }

        /// <summary>
        /// Orders by name, then by definition tier. The name comparison is weighted by 1000 and the
        /// tier difference by 100, so tier only decides when the names are equal, as long as tiers
        /// differ by less than 10.
        /// </summary>
        int SortWeapons(AbstractDeployable _a, AbstractDeployable _b)
        {
            DeployableWeapon a = _a as DeployableWeapon;
            DeployableWeapon b = _b as DeployableWeapon;

            int name = a.Name.CompareTo(b.Name);
            int tier = a.GetDefinition().Tier - b.GetDefinition().Tier;
            return name * 1000 + tier * 100;
        }

        /// <summary>
        /// Relays hover changes from any cell to the panel's listeners.
        /// </summary>
        private void OnCandidateUIHoveredCb(DeployableCandidateUI _candidateUI)
        {
            OnCandidateHoveredChanged?.Invoke(_candidateUI);
        }
        
        /// <summary>
        /// The close sound plays only for animated hides. DockUI is cleared before HideTransition,
        /// and the cells are only hidden here, not destroyed.
        /// </summary>
        public void Hide(float _duration = 0.5f)
        {
            if (ShownOrShowing == false)
            {
                return;
            }

            ShownOrShowing = false;
            if (DockUI != null)
            {
                DockUI.Dock.OnDeployabilityChange -= ClosePanelIfNecessary;
            }

            if (_duration != 0)
            {
                WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Dock_Hangar_Close);
            }

            DockUI = null;

            HideTransition(_duration);

            OnHiddingOrHidden?.Invoke();
        }

        /// <summary>
        /// Example: 8 cells with MaxRow 4 gives rowCount = ceil(8/4) = 2. If rowCount exceeds 9,
        /// the constraint count grows until it no longer does; 40 cells go from 4 to 5, giving
        /// rowCount 8. The height uses fixed constants (4 gives 38·4 + 4·3 + 28 = 192), while the
        /// width uses the layout's own cell size, spacing and padding.
        /// </summary>
        void ComputePanelSizes()
        {
            holderLayout.constraintCount = MaxRow;
            var rowCount = Mathf.CeilToInt(Mathf.Max(candidateUIHolders.Count, minHangarPlaces) / (float)holderLayout.constraintCount);
            while (rowCount > 9)
            {
                holderLayout.constraintCount++;
                rowCount = Mathf.CeilToInt(Mathf.Max(candidateUIHolders.Count, minHangarPlaces) / (float)holderLayout.constraintCount);
            }

            float cellSide = 38f;
            float spacing = 4f;
            float padding = 28f;
            float openedHeight = cellSide * holderLayout.constraintCount + spacing * (holderLayout.constraintCount - 1) + padding;
            float openedWidth = rowCount * holderLayout.cellSize.x + (rowCount - 1) * holderLayout.spacing.x + holderLayout.padding.left + holderLayout.padding.right;
            openPanelSize = new Vector2(openedWidth, openedHeight);
            closedPanelSize = new Vector2(initialWidth, 0);
        }

        /// <summary>
        /// Each cell animates for half the given duration, and the start delays are spread over the
        /// other half. Example: ShowTransition(0.5) passes 0.25, so each cell takes 0.125; with 8
        /// cells the delay step is 0.015625 and the last cell ends near 0.234.
        /// </summary>
        void DisplayCandidates(float _fullDuration)
        {
            float startDelay = 0;
            float itemAnimDuration = 0.5f * _fullDuration;
            float eachDelay = 0;
            if (candidateUIHolders.Count > 0)
            {
                eachDelay = (_fullDuration - itemAnimDuration) / candidateUIHolders.Count;
            }
            for (int i = 0; i < candidateUIHolders.Count; i++)
            {
                var holder = candidateUIHolders[i];
                holder.Show(startDelay, itemAnimDuration);

                holder.CanvasGroup.blocksRaycasts = true;

                startDelay += eachDelay;
            }
        }

        /// <summary>
        /// Same staggering as DisplayCandidates but from the last cell back to the first. A zero
        /// duration hides each cell instantly. Turning off raycasts stops hidden cells from taking
        /// clicks.
        /// </summary>
        void ProgressiveCandidatesHide(float _fullDuration)
        {
            float startDelay = 0;
            float itemAnimDuration = 0.5f * _fullDuration;
            float eachDelay = 0;
            if (candidateUIHolders.Count > 0)
            {
                eachDelay = (_fullDuration - itemAnimDuration) / candidateUIHolders.Count;
            }
            for (int i = candidateUIHolders.Count - 1; i >= 0; i--)
            {
                var holder = candidateUIHolders[i];

                if (_fullDuration == 0)
                {
                    holder.InstantHide(false);
                }
                else
                {
                    holder.Hide(startDelay, itemAnimDuration);
                }

                holder.CanvasGroup.blocksRaycasts = false;

                startDelay += eachDelay;
            }
        }

        /// <summary>
        /// Kills the running tween so that it cannot keep resizing the holder after a new one
        /// starts.
        /// </summary>
        void ClearPanelAnimation()
        {
            if (panelAnimation != null && panelAnimation.IsActive())
            {
                panelAnimation.Kill();
            }            
            panelAnimation = null;
        }

        /// <summary>
        /// Closes in two stages after the cells hide. First the width shrinks to initialWidth at
        /// full height while the title fades out, then the height collapses to 0. For 0.5 seconds:
        /// cells 0–0.25, width 0.25–0.5, height 0.5–0.625. A zero duration sets the closed size at
        /// once. SetUpdate(true) applies to the whole sequence, so it runs regardless of
        /// Time.timeScale, and OnComplete snaps to the exact final size. The title is only looked
        /// up while the holder is active in the hierarchy.
        /// </summary>
        void HideTransition(float _fullAnimationDuration)
        {
            ComputePanelSizes();

            ClearPanelAnimation();

            float allCandidateHideDuration = 0.5f * _fullAnimationDuration;
            float apparitionDuration = _fullAnimationDuration * 0.25f;
            float disapparitionDuration = _fullAnimationDuration * 0.50f;

            TextMeshProUGUI title = null;
            if (PanelRectTransform.gameObject.activeInHierarchy)
            {
                title = PanelRectTransform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>(true);
            }

            ProgressiveCandidatesHide(allCandidateHideDuration);

            panelAnimation = DOTween.Sequence();
            Vector2 closedSize = new Vector2(initialWidth, openPanelSize.y);
            if (_fullAnimationDuration == 0)
            {
                PanelRectTransform.sizeDelta = closedPanelSize;
                return;
            }
            panelAnimation.Insert(allCandidateHideDuration, PanelRectTransform.DOSizeDelta(closedSize, disapparitionDuration));
            if (title != null)
            {
                panelAnimation.Insert(allCandidateHideDuration, title.DOFade(0f, disapparitionDuration));
            }
            panelAnimation.Insert(allCandidateHideDuration + disapparitionDuration, PanelRectTransform.DOSizeDelta(closedPanelSize, apparitionDuration))
                .SetUpdate(true)
                .OnComplete(() => PanelRectTransform.sizeDelta = closedPanelSize);
        }

        /// <summary>
        /// The reverse of HideTransition. The holder is reset to its closed size, its height grows
        /// during the first quarter, and when that tween completes the cells start appearing while
        /// the width grows and the title fades in. For 0.5 seconds: height 0–0.125, then width,
        /// title and cells 0.125–0.375.
        /// </summary>
        void ShowTransition(float _fullAnimationDuration)
        {
            ComputePanelSizes();
            ClearPanelAnimation();

            float itemApparitionDuration = 0.5f * _fullAnimationDuration;
            float firstPartDuration = _fullAnimationDuration * 0.25f;
            float secondPartDuration = _fullAnimationDuration * 0.5f;

            PanelRectTransform.sizeDelta = closedPanelSize;
            TextMeshProUGUI title = null;
            if (PanelRectTransform.gameObject.activeInHierarchy)
            {
                title = PanelRectTransform.GetChild(0).GetComponentInChildren<TextMeshProUGUI>(true);
            }

            Vector2 closedSize = new Vector2(closedPanelSize.x, openPanelSize.y);
            panelAnimation = DOTween.Sequence();
            panelAnimation.Insert(0f, PanelRectTransform.DOSizeDelta(closedSize, firstPartDuration)
                .OnComplete(() => DisplayCandidates(itemApparitionDuration)));
            if (title != null)
            {
                title.alpha = 0f;
                panelAnimation.Insert(firstPartDuration, title.DOFade(1f, secondPartDuration));
            }
            panelAnimation.Insert(firstPartDuration, PanelRectTransform.DOSizeDelta(openPanelSize, secondPartDuration))
                .SetUpdate(true)
                .OnComplete(() => PanelRectTransform.sizeDelta = openPanelSize);
        }

        /// <summary>
        /// Each cell is unsubscribed before it is destroyed. Destroy is deferred until the end of
        /// the frame, so the list is cleared explicitly to stop stale entries from being reused.
        /// </summary>
        void ClearCandidateUIs()
        {
            foreach (var candidateUIHolder in candidateUIHolders)
            {
                DeployableCandidateUI candidateUI = candidateUIHolder.GetComponentInChildren<DeployableCandidateUI>();
                if (candidateUI != null)
                {
                    candidateUI.OnCandidateLeftClick -= SelectCandidate;
                    candidateUI.OnCandidateShouldBeRemoved -= OnCandidateShouldBeRemovedCb;
                    candidateUI.OnHoveredChanged -= OnCandidateUIHoveredCb;
                }
                Destroy(candidateUIHolder.gameObject);
            }

            candidateUIHolders.Clear();
        }

        /// <summary>
        /// Unhooks the cell and destroys the holder whose child is that cell, which removes it from
        /// the grid without rebuilding the panel.
        /// </summary>
        private void OnCandidateShouldBeRemovedCb(DeployableCandidateUI _candidateUI)
        {
            _candidateUI.OnCandidateShouldBeRemoved -= OnCandidateShouldBeRemovedCb;
            _candidateUI.OnCandidateLeftClick -= SelectCandidate;
            for (int i = 0; i < candidateUIHolders.Count; i++)
            {
                var holder = candidateUIHolders[i];
                var candidateUI = holder.GetComponentInChildren<DeployableCandidateUI>();
                if (candidateUI == _candidateUI)
                {
                    candidateUIHolders.Remove(holder);
                    Destroy(holder.gameObject);
                }
            }
        }

        /// <summary>
        /// replaceDeployableCandidate is true when the candidate is not linked to the open dock.
        /// Officers skip the deployability checks. A candidate already on another dock is
        /// undeployed there first. A candidate already on this dock is not redeployed; instead the
        /// state machine event returns the dock to its deployed state. If the candidate cannot be
        /// deployed, the warning shows at once and then fades after 1 second over 0.5 seconds, and
        /// the panel stays open.
        /// </summary>
        void SelectCandidate(DeployableCandidateUI _candidateUI)
        {
            if (OnCandidateSelectedForDock != null)
            {
                bool replaceDeployableCandidate = DockUI != null && this.DockUI.Dock != _candidateUI.DeployCandidate.LinkedDock;
                bool candidateCanBeDeployed = (DockUI != null
                                          && this.DockUI.Dock.CanDeploy(true)
                                          && _candidateUI.DeployCandidate.CanDeploy())
                                          || _candidateUI.DeployCandidate is DeployableOfficer;
                if (candidateCanBeDeployed)
                {
                    if (_candidateUI.DeployCandidate.LinkedDock != null && replaceDeployableCandidate)
                    {
                        _candidateUI.SetUnHovered();
                        _candidateUI.DeployCandidate.LinkedDock.StartUndeploying();
                        _candidateUI.DeployCandidate.LinkedDock.FinalizeUndeploying();
                    }
                    DockUI.RefreshShowingCandidateVisibility(false);
                    if (replaceDeployableCandidate)
                    {
                        OnCandidateSelectedForDock(_candidateUI.DeployCandidate, DockUI);
                    }
                    else
                    {
                        DockUI.FiniteStateMachine.Event("cancelCandidatesChoiceToDeployed");
                    }

                    Hide(0.5f);
                }
                else
                {
                    if (warningMessage != null)
                    {
                        warningMessage.InstantShow();
                        warningMessage.Hide(1, 0.5f);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Selected a candidate without listeners");
            }
        }

        /// <summary>
        /// Kills the tween so that its callbacks do not touch this object after it is destroyed.
        /// </summary>
        void OnDestroy()
        {
            ClearPanelAnimation();
        }
    }
}
