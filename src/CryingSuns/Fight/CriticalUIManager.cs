/*
 * Shows one battleship's critical effects on the fight UI through a fixed set of preset icons,
 * each tied to one critical type and room. Init subscribes to the ship state's add and remove
 * events, sets up every preset icon for the ship's team and hides the warning sign. Each added
 * critical is queued and the sign is shown. Update first places the holders at the room corners,
 * on a frame after Init. After that it dequeues queued criticals, at most one per half second of
 * unscaled time, and plays the matching icon's appearing sequence. Removing the last critical
 * hides the sign, and OnDestroy unsubscribes and kills any running sequences.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UITools;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Fight
{
    /// <summary>
    /// Responsible of  Counter spawning
    /// </summary>
    public class CriticalUIManager : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// Minimum unscaled seconds between the starts of two appearing animations;
        /// TryUnqueueAppearing checks it.
        /// </summary>
        public const float DELAY_BETWEEN_CRITICUI_APPARITION = 0.5f; //Time in second
        /// <summary>
        /// Vertical shift added to the squadron and weapon holders after they are moved to their
        /// room corner; the hull holder is not shifted.
        /// </summary>
        public const float CRITICAL_POSITION_OFFSET = -2;

        /// <summary>
        /// Preset icons, one per critical type and room pair; GetCriticalEffectUI returns the first
        /// one that matches.
        /// </summary>
        [SerializeField] List<PlayerCriticalEffectUI> playerCriticalEffectsUI = new List<PlayerCriticalEffectUI>();
        [SerializeField] UIGroupManager criticalSign;

        [SerializeField] RectTransform squadronCriticalHolder;
        [SerializeField] RectTransform weaponCriticalHolder;
        [SerializeField] RectTransform lifeCriticalHolder;

        /// <summary>
        /// Criticals waiting for their appearing animation; OnCriticalAddedCb fills it and
        /// TryUnqueueAppearing drains one entry per allowed interval.
        /// </summary>
        Queue<CriticalEffect> queuedAppearingCriticals = new Queue<CriticalEffect>();
        List<CriticalEffectUI> criticalEffectUIs = new List<CriticalEffectUI>();


        BattleshipStateUI battleshipStateUI = null;
        BattlefieldUI battlefieldUI = null;

        /// <summary>
        /// Created when the first appearing sequence plays, and kept so OnDestroy can kill
        /// sequences that are still running.
        /// </summary>
        List<DG.Tweening.Sequence> appearingSequencesInProgress = null;

        /// <summary>
        /// Uses unscaled time, so the spacing between animations does not depend on Time.timeScale.
        /// </summary>
        float lastAppearingStartedAt = 0;
        bool positionAreInitialized = false;
        /// <summary>
        /// The frame on which Init ran; Update reads the room holders' corners only on a later
        /// frame.
        /// </summary>
        int initFrame = -1;
        BattleshipStateForFight battleshipStateForFight = null;

        public Team Team => battleshipStateForFight.Team;
        #endregion Fields

        #region Functions
        #region Init/End
        public void Init(BattleshipStateForFight _battleshipStateForFight, BattlefieldUI _battlefieldUI, BattleshipStateUI _battleshipStateUI)
        {
            battleshipStateForFight = _battleshipStateForFight;
            battlefieldUI = _battlefieldUI;
            battleshipStateUI = _battleshipStateUI;

            battleshipStateForFight.OnCriticalAdded += OnCriticalAddedCb;
            battleshipStateForFight.OnCriticalRemoved += OnCriticalRemovedCb;

            // Passing null keeps each icon's serialized critical type; only the team is set from
            // the ship state.
            foreach (PlayerCriticalEffectUI _criticalEffectUI in playerCriticalEffectsUI)
                _criticalEffectUI.Init(null, battleshipStateForFight.Team);

            // The sign starts hidden until the first critical arrives.
            if (this.criticalSign != null)
                this.criticalSign.InstantHide(false);
            initFrame = Time.frameCount;
        }

        private void OnDestroy()
        {
            if (battleshipStateForFight != null)
            {
                battleshipStateForFight.OnCriticalAdded -= OnCriticalAddedCb;
                battleshipStateForFight.OnCriticalRemoved -= OnCriticalRemovedCb;
            }

            // The list stays null until something has appeared, so the check covers a manager that
            // never animated.
            if (appearingSequencesInProgress != null)
            {
                foreach (var _sequence in this.appearingSequencesInProgress)
                {
                    // Kill(false) stops a sequence without completing it, so its OnComplete
                    // callback, which destroys the clone, does not run.
                    _sequence.Kill(false);
                }
                this.appearingSequencesInProgress.Clear();
            }
        }

        #endregion Init/End
        #region PositionRefresh
        void RefreshCriticalPosition()
        {
            /*
             * Currently there is no idea on how to do this static, it depend on the UI state wich is non-static
             * Solution: need to temporarily disable any dynamism in UI (no fitter hopefully)
             */
            Vector3[] _array = new Vector3[4];

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 1 is
            // the top-left corner each holder is moved to.
            battleshipStateUI.SquadronsRoom.criticalHolder.GetWorldCorners(_array);
            //once set it staies and doesnt need update
            if (positionAreInitialized == false)
            {

                // Setting the flag here makes Update switch from positioning to dequeuing on the
                // next frame.
                positionAreInitialized = true;
                squadronCriticalHolder.transform.position = _array[1];
                // For example, an offset of -2 lowers the holder's anchoredPosition by 2 units
                // below the corner.
                squadronCriticalHolder.GetComponent<RectTransform>().anchoredPosition += (Vector2.up * CRITICAL_POSITION_OFFSET);

                battleshipStateUI.WeaponsRoom.criticalHolder.GetWorldCorners(_array);
                weaponCriticalHolder.transform.position = _array[1];
                weaponCriticalHolder.GetComponent<RectTransform>().anchoredPosition += (Vector2.up * CRITICAL_POSITION_OFFSET);

                battleshipStateUI.HullRoom.criticalHolder.GetWorldCorners(_array);
                lifeCriticalHolder.transform.position = _array[1];
            }

        }
        #endregion PositionRefresh
        #region UIRefresh
        /// <summary>
        /// Stretches the given effect UI over its whole parent by setting anchors from 0 to 1 and
        /// both offsets to zero.
        /// </summary>
        void UpdateCriticalEffectBreachUI(CriticalEffectUI _effectUI)
        {
            RectTransform _transform = _effectUI.GetComponent<RectTransform>();
            _transform.anchorMax = Vector2.one;
            _transform.anchorMin = Vector2.zero;
            _transform.offsetMax = Vector2.zero;
            _transform.offsetMin = Vector2.zero;
        }
        #endregion UIRefresh
        #region Getter
        /// <summary>
        /// Linear search; it returns null when no preset icon matches, and TryUnqueueAppearing then
        /// asserts.
        /// </summary>
        public PlayerCriticalEffectUI GetCriticalEffectUI(CriticalEffectType _type, BattleshipRoom _room)
        {
            foreach (PlayerCriticalEffectUI _playerCriticalEffectUi in playerCriticalEffectsUI)
            {
                if (_playerCriticalEffectUi.CriticalType == _type && _playerCriticalEffectUi.BattleshipRoom == _room)
                    return _playerCriticalEffectUi;
            }

            return null;
        }
        #endregion Getter

        #region Callbacks
        public void OnCriticalAddedCb(BattleshipStateForFight _battleshipStateForFight, CriticalEffect _effect)
        {
            // The effect is queued even when there is no sign; the animation timing is handled
            // later in Update.
            queuedAppearingCriticals.Enqueue(_effect);
            if (this.battleshipStateForFight.criticalEffects.Count > 0 && this.criticalSign != null)
            {
                // The "in" sound plays only on the change from hidden to shown, so further
                // criticals while the sign is up stay silent.
                if (this.criticalSign.State == UIGroupManagerState.hidden)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Fight_Critic_State_In);
                this.criticalSign.Show();
            }
        }

        void TryUnqueueAppearing()
        {
            // Example: if the last animation started at 10.0 s, a call at 10.4 s does nothing and
            // a call at 10.6 s dequeues one critical.
            if ((Time.unscaledTime - lastAppearingStartedAt) > DELAY_BETWEEN_CRITICUI_APPARITION && queuedAppearingCriticals.Count > 0)
            {
                DG.Tweening.Sequence _sequence = null;

                CriticalEffect _criticalEffect = queuedAppearingCriticals.Dequeue();
                PlayerCriticalEffectUI _criticalEffectUI = GetCriticalEffectUI(_criticalEffect.type, _criticalEffect.battleshipRoom);

                // Without a Battlefield instance the critical is still dequeued, but nothing
                // plays, so it is dropped.
                if (Battlefield.HasInstance)
                {
                    if (_criticalEffectUI != null)
                    {
                        _sequence = _criticalEffectUI.BuildApearingSequence();
                        _sequence.Play();

                        if (appearingSequencesInProgress == null)
                            appearingSequencesInProgress = new List<DG.Tweening.Sequence>();

                        //cleanup
                        for (int i = 0; i < appearingSequencesInProgress.Count; ++i)
                        {
                            DG.Tweening.Sequence _seq = appearingSequencesInProgress[i];
                            // Finished or killed sequences are pruned before the new one is added;
                            // decrementing i makes up for the index shift after RemoveAt.
                            if (_seq == null || _seq.IsActive() == false || _seq.IsComplete() == true)
                            {
                                appearingSequencesInProgress.RemoveAt(i);
                                --i;
                            }
                        }
                        appearingSequencesInProgress.Add(_sequence);

                        // The interval is reset only when a sequence actually played, so a missing
                        // icon does not delay the next critical.
                        lastAppearingStartedAt = Time.unscaledTime;
                    }
                    else
                    {
                        UnityEngine.Assertions.Assert.IsTrue(false, "criticalEffectUI not found for " + _criticalEffect.type + " " + _criticalEffect.battleshipRoom);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first DockUI whose Dock is the given dock, or null.
        /// </summary>
        DockUI GetDockUIFromDock(Dock _dockCritical)
        {
            DockUI _foundDockUi = null;
            foreach (DockUI _dockUi in battlefieldUI.DockUIs)
            {
                if (_dockUi.Dock == _dockCritical)
                {
                    _foundDockUi = _dockUi;
                    break;
                }
            }
            return _foundDockUi;
        }

        /// <summary>
        /// The parameter has the same name as the field and hides it, so the count check below
        /// reads the sender's state; if several entries match, the last one is removed.
        /// </summary>
        public void OnCriticalRemovedCb(BattleshipStateForFight battleshipStateForFight, CriticalEffect _critical)
        {
            CriticalEffectUI _effectToRemove = null;
            foreach (var _effect in criticalEffectUIs)
            {
                if (_critical == _effect.CriticalEffect)
                {
                    _effectToRemove = _effect;
                }
            }
            criticalEffectUIs.Remove(_effectToRemove);

            if (battleshipStateForFight.criticalEffects.Count == 0 && this.criticalSign != null)
            {
                this.criticalSign.Hide();
                // The sign hides whenever no criticals remain, but the "out" sound plays only
                // while the fight is in progress.
                if (Battlefield.HasInstance == true && Battlefield.Instance.CurrentFightState == Battlefield.FightState.InProgress)
                    WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.Fight_Critic_State_Out);
            }
        }

        /// <summary>
        /// Positioning comes before dequeuing: nothing is animated until the holders have been
        /// placed.
        /// </summary>
        void Update()
        {
            if (positionAreInitialized)
                TryUnqueueAppearing();
            else if (initFrame != Time.frameCount)
                RefreshCriticalPosition();
        }
        #endregion Callbacks

        /// <summary>
        /// Asks the state to add a random critical; the UI reacts through the OnCriticalAdded
        /// event, not directly.
        /// </summary>
        public void AddCritical()
        {
            battleshipStateForFight.TryAddRandomCriticalEffect();
        }
        #endregion Functions
    }
}
