/*
 * Draws one battleship room: its header state, its support docks, the empty slots left for docks
 * not yet installed, and its hover highlight. It attaches to a BattleshipStateUI and reads the
 * BattleshipState through it. _Init subscribes to that state's room, hover and upgrade events,
 * then builds the placeholder slots, then fills the dock list, so placeholders exist before any
 * dock UI is created. Support dock widgets are pooled. Each refresh detaches them all and binds
 * them again to the room's current docks, creating new ones only when the pool runs short. Room
 * state and hover changes arrive as callbacks that are filtered to this room.
 */
using System.Collections.Generic;
using CryingSuns.Tools.Audio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.Navigation;

namespace CryingSuns.PlayerStatus
{
    /// <summary>
    /// Represents a room on Battleship.
    /// </summary>
    public class RoomUI : AbstractAttachable<BattleshipStateUI>
    {
        private const float HIGHLIGHT_OFFSET = 4f;

        [SerializeField] private RoomHeaderUI headerUI;
        [SerializeField] public RectTransform criticalHolder;
        [SerializeField] public RectTransform supportDockUIHolder;
        [SerializeField] private SupportDockUI supportDockUIPrefab;

        private RectTransform unitInfoPanelAnchor;
        /// <summary>
        /// Pool of dock widgets for this room. On refresh, entries are detached and reused rather
        /// than destroyed.
        /// </summary>
        private List<SupportDockUI> supportDockUIs;
        private BattleshipState battleshipState;
        /// <summary>
        /// Placeholder slots created for docks the room could still hold. RefreshPlaceholder trims
        /// this list from the front as real dock widgets take their place.
        /// </summary>
        private List<GameObject> supportPlaceHolders = new List<GameObject>();

        /// <summary>
        /// Kept so that a later highlight change or _Reset can kill it before another one starts.
        /// </summary>
        private Sequence highlightTween;
        /// <summary>
        /// Guards Highlight and UnHighlight so that the header is only called when the highlighted
        /// state actually flips.
        /// </summary>
        private bool highlighted;

        public RoomHeaderUI Header {
            get { return headerUI; }
        }
        public RectTransform UnitInfoPanelAnchor
        {
            get
            {
                // Found lazily and cached. If no candidates panel or grid exists yet, null is
                // returned and the search runs again on the next access.
                if (unitInfoPanelAnchor == null)
                {
                    // Passing true includes inactive children, so the anchor can be found while
                    // the panel is hidden.
                    var deployablesCandidatesPanel = GetComponentInChildren<DeployableCandidatesPanelUI>(true);

                    if (deployablesCandidatesPanel != null)
                    {
                        var gridLayout = deployablesCandidatesPanel.GetComponentInChildren<GridLayoutGroup>(true);
                        if (gridLayout != null)
                        {
                            unitInfoPanelAnchor = gridLayout.transform as RectTransform;
                        }
                    }
                }
                return unitInfoPanelAnchor;
            }
        }
        public BattleshipStateUI BattleshipStateUI {
            get { return attachedObject; }
        }
        public BattleshipState BattleshipState {
            get
            {
                // Read again on every access while attached, so the cache follows the current
                // state. After detaching, the last known state is still returned.
                if(BattleshipStateUI != null)
                {
                    battleshipState = BattleshipStateUI.BattleshipState;
                }
                return battleshipState;
            }
        }

        private int SupportDockUIMaxNumber
        {
            // Player ships can hold up to the definition's per-room maximum. Other ships are
            // capped at the docks they already have, so an enemy room gets no placeholders. With
            // no state this is 0, which hides the dock holder.
            get => BattleshipState != null ? BattleshipState.Team == Team.player ? BattleshipState.BattleshipDef.MaxSupportDockCountForRoom(headerUI.Room) : BattleshipState.GetSupportDocksCountOfRoom(headerUI.Room) : 0;
        }
        
        private GameObject supportPlaceholder
        {
            // Looked up by key from the prefab definitions on every access.
            get => GameConfig.ProdDefinitions.Prefabs.GetGameObject("SupportDockPlaceHolder");
        }

        protected override void _Init()
        {
            // The header is attached first so that its room is known before the dock counts below
            // read headerUI.Room.
            headerUI.AttachTo(BattleshipState, false);
            if (supportDockUIs == null)
            {
                supportDockUIs = new List<SupportDockUI>();
            }
            if (BattleshipState != null)
            {
                BattleshipState.OnRoomStateChange += OnRoomStateChangeCb;
                BattleshipState.UpgradeModel.OnLevelUpgraded += OnSupportDockMayBeAdded;
                BattleshipState.OnRoomHoverChange += OnRoomHoverChangeCb;

                AddPlaceholders();
            }

            RefreshSupportDockCount();
        }

        private void AddPlaceholders()
        {
            // Only the list is emptied here. Placeholder objects already in the holder are not
            // destroyed.
            supportPlaceHolders.Clear();

            // Enemy rooms rebuild their dock widgets from scratch, so the existing SupportDockUI
            // children and the pool are discarded.
            if (BattleshipState.Team == Team.enemy)
            {
                HierarchyTools.DestroyChildren<SupportDockUI>(supportDockUIHolder);
                supportDockUIs.Clear();
            }

            // Example: a player room with a maximum of 3 and 1 installed dock gets 2 placeholders.
            // A difference of zero or less adds none.
            int nbPlaceholdersToAdd = SupportDockUIMaxNumber - BattleshipState.GetSupportDocksCountOfRoom(headerUI.Room);
            for (int i = 0; i < nbPlaceholdersToAdd; i++)
            {
                if (supportDockUIHolder != null)
                {
                    var placeholder = Instantiate(supportPlaceholder, supportDockUIHolder);
                    // Placed at the front. RefreshPlaceholder later moves every placeholder to the
                    // end.
                    placeholder.transform.SetSiblingIndex(0);
                    supportPlaceHolders.Add(placeholder);
                }
            }
        }

        private void OnSupportDockMayBeAdded(UpgradeItem _upgradeItem)
        {
            // A refresh happens only when the upgrade adds a dock to this same room. Other upgrade
            // types, and docks for other rooms, are ignored.
            var squadronsDockAdded = _upgradeItem.Type == UpgradeType.SquadronsSupportDock && headerUI.Room == BattleshipRoom.Squadrons;
            var weaponsDockAdded = _upgradeItem.Type == UpgradeType.WeaponsSupportDock && headerUI.Room == BattleshipRoom.Weapons;
            var hullDockAdded = _upgradeItem.Type == UpgradeType.HullSupportDock && headerUI.Room == BattleshipRoom.Hull;
            if (squadronsDockAdded || weaponsDockAdded || hullDockAdded)
            {
                RefreshSupportDockCount();
            }
        }

        private void RefreshSupportDockCount()
        {
            // The holder is hidden entirely when the room cannot hold any dock.
            supportDockUIHolder.gameObject.SetActive(SupportDockUIMaxNumber > 0);
            foreach (var supportDockUI in supportDockUIs)
            {
                // Every pooled widget is freed first, so the loop below can bind them again in the
                // order the docks are enumerated.
                supportDockUI.Detach();
            }

            if (BattleshipState != null)
            {
                BattleshipState.ForEachSupportDock((Dock _dock) =>
                {
                    var placeForInstantiateFound = false;
                    // Reuses the first free widget. A new one is created only when every pooled
                    // widget is already bound.
                    foreach (var supportDockUI in supportDockUIs)
                    {
                        if (supportDockUI.AttachedObject == null)
                        {
                            supportDockUI.AttachTo(_dock, BattleshipStateUI, headerUI.Room);
                            placeForInstantiateFound = true;
                            break;
                        }
                    }

                    if (placeForInstantiateFound)
                    {
                        return;
                    }

                    InstantiateSupportDockUI(_dock);
                },
                headerUI.Room);
            }
        }

        /// <summary>
        /// Passing a dock keeps that dock's own panel open. With the default null, the panel of
        /// every pooled dock is closed.
        /// </summary>
        public void ForceCloseCandidatesPanelUI(DockUI _dockUINotToClose = null)
        {
            foreach (var supportDockUI in supportDockUIs)
            {
                if (supportDockUI.DockUI != _dockUINotToClose)
                {
                    supportDockUI.DockUI.ForceCloseCandidatesPanelUI();
                }
            }
        }

        private void InstantiateSupportDockUI(Dock _dock)
        {
            if (supportDockUIHolder != null)
            {
                // Taken before the new widget is created, because the new widget becomes the last
                // child. After the placeholders are reordered, this child is put back at the end.
                var placeHolderToBeDestroyed = supportDockUIHolder.GetChild(supportDockUIHolder.childCount - 1);
                SupportDockUI supportDockUI = Instantiate(supportDockUIPrefab, supportDockUIHolder);
                supportDockUI.AttachTo(_dock, BattleshipStateUI, headerUI.Room);
                supportDockUIs.Add(supportDockUI);
                // Runs after the Add so that the count check sees the new dock.
                RefreshPlaceholder();
                placeHolderToBeDestroyed.SetAsLastSibling();
            }
            else
            {
                Assert.IsFalse(true, "supportDockUIHolder reference is missing !");
            }
        }

        private void RefreshPlaceholder()
        {
            if (supportPlaceHolders.Count > 0)
            {
                foreach (var supportDockPlaceholder in supportPlaceHolders)
                {
                    supportDockPlaceholder.transform.SetAsLastSibling();
                }

                // Example: with a maximum of 3, 2 placeholders and now 2 dock widgets make 4, so
                // the front placeholder is destroyed and removed, leaving 3 slots.
                if ((supportDockUIs.Count + supportPlaceHolders.Count) > SupportDockUIMaxNumber)
                {
                    Destroy(supportPlaceHolders[0]);
                    supportPlaceHolders.RemoveAt(0);
                }
            }
        }

        protected override void _Refresh()
        {
        }

        protected override void _Reset()
        {
            // The room-state and hover handlers are removed from the same state they were added to
            // in _Init.
            if (BattleshipState != null)
            {
                BattleshipState.OnRoomStateChange -= OnRoomStateChangeCb;
                BattleshipState.OnRoomHoverChange -= OnRoomHoverChangeCb;
            }
            // Stops any running highlight sequence so that it does not outlive the attachment.
            ResetHighlightTween();
        }
        
        /// <summary>
        /// Callback when a item change associated room. 
        /// </summary>
        /// <param name="_room"></param>
        public void OnRoomStateChangeCb(BattleshipRoom _room)
        {
            if (_room == headerUI.Room)
            {
                RefreshRoomState();
            }
        }

        /// <summary>
        /// Callback when a the associated room is hovered 
        /// </summary>
        /// <param name="_room"></param>
        public void OnRoomHoverChangeCb(BattleshipRoom _room, bool _hovered)
        {
            if (_room == headerUI.Room)
            {
                if (_hovered)
                {
                    Highlight();
                }
                else
                {
                    UnHighlight();
                }
            }
        }

        public void RefreshRoomState()
        {
            // A damages-type critical on this room shows it as down. Any other critical shows it
            // as critical, and no critical shows it as normal. After that, every dock widget is
            // refreshed.
            if (HasCritical())
            {
                if (IsDown())
                {
                    headerUI.SetState(RoomState.down);
                }
                else
                {
                    headerUI.SetState(RoomState.critical);
                }
            }
            else
            {
                headerUI.SetState(RoomState.normal);
            }

            if (supportDockUIs != null)
            {
                foreach (var dockUI in supportDockUIs)
                {
                    dockUI.Refresh();
                }
            }
        }

        /// <summary>
        /// Retruns True if the Room has critical, False otherwise.
        /// </summary>
        public bool HasCritical()
        {
            // With no Battlefield instance the room always reads as having no critical.
            // BattleshipState must be set here, because its Team is read.
            var bs = Battlefield.HasInstance ? Battlefield.Instance.GetBattleship(BattleshipState.Team) : null;
            return bs != null ? bs.HasCriticalEffect(_room: headerUI.Room) : false;
        }

        /// <summary>
        ///  Retruns True if the Room is down because of the current critical(s), False otherwise.
        /// </summary>
        public bool IsDown()
        {
            var bs = Battlefield.HasInstance ? Battlefield.Instance.GetBattleship(BattleshipState.Team) : null;
            // Narrower than HasCritical: only a damages-type critical on this room counts.
            return bs != null ? bs.HasCriticalEffect(CriticalEffectType.damages, headerUI.Room) : false;
        }

        public void Highlight()
        {
            // Any running sequence is killed first, even when the state does not change.
            ResetHighlightTween();

            if (!highlighted)
            {
                // SetUpdate(true) makes the sequence run independently of Unity's time scale.
                highlightTween = DOTween.Sequence().SetUpdate(true);

                highlighted = true;
                headerUI.Highlight();
            }
        }

        public void UnHighlight()
        {
            ResetHighlightTween();

            if (highlighted)
            {
                highlightTween = DOTween.Sequence().SetUpdate(true);

                highlighted = false;
                headerUI.UnHighlight();
            }
        }

        private void ResetHighlightTween()
        {
            // IsActive is checked so that Kill is only called on a sequence DOTween still tracks.
            if (highlightTween != null && highlightTween.IsActive())
            {
                highlightTween.Kill();
            }
            highlightTween = null;
        }
    }
}
