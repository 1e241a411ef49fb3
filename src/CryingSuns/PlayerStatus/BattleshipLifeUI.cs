/*
 * Draws one gauge per hull part of a BattleshipLife and keeps them in step with it. Init resets
 * the component, binds to the life held by the given BattleshipState, activates a gauge for each
 * part, fills them and subscribes to the life and immunity events; Reset drops the subscriptions
 * and also runs from OnDestroy. Each life change redraws every gauge, breaks those above the top
 * intact part, plays a heal or hit sound, shows a floating number and refreshes the background
 * colour, the right padding and, for the player, the low-life warning.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using CryingSuns.Tools.Audio;
using CryingSuns.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.PlayerStatus
{
    public class BattleshipLifeUI : MonoBehaviour
    {
        #region Events
        /// <summary> Called after the impacted hull parts have been updated </summary>
        public event UnityAction<HullPartUI> OnHullPartUIUpdated;
        #endregion

        #region Properties
        private bool IsEnemyLife { get { return team == Team.enemy; } }
        #endregion

        [SerializeField]
        private BattleshipLife life;

        /// <summary>
        /// Indexed like the hull parts: gauge i shows part i, and gauges past the part count are
        /// deactivated.
        /// </summary>
        [SerializeField]
        private List<HullPartUI> hullPartGaugesUI;

        //The background UI behind the gauge as a click helper
        [SerializeField]
        private Image background;

        [SerializeField]
        private HorizontalLayoutGroup layoutGroup;

        [SerializeField]
        private GameObject lowlifeWarning;

        /// <summary>
        /// Gauge that receives the floating damage or heal number for the current change.
        /// </summary>
        private HullPartUI previousNonBrokenHullPart;

        /// <summary>
        /// Remembers the last evaluated warning state so the critical-hull notification fires only
        /// on entering low life.
        /// </summary>
        private LifeState lifeState = LifeState.high;

        private bool shipIsBurning;
        private Team team;
        private BattleshipState batteshipState;

        /// <summary>
        /// Unsubscribes before dropping the life so a replaced or destroyed view stops receiving
        /// its events; Unity also calls a method named Reset when the component is reset in the
        /// editor.
        /// </summary>
        public void Reset()
        {
            if(life != null)
            {
                life.OnLifeChange -= OnLifeChangeCb;
                life.OnImmunityStatusChanged -= UpdateArmoredHulls;
                life = null;
            }

            previousNonBrokenHullPart = null;

            shipIsBurning = false;

            team = Team.none;

            lifeState = LifeState.high;

            batteshipState = null;

            if (lowlifeWarning != null)
            {
                lowlifeWarning.SetActive(false);
            }

            foreach (HullPartUI hull in hullPartGaugesUI)
            {
                hull.Reset();
            }
        }

        /// <summary>
        /// Needs a life with at least one part, because the background colour reads the gauge at
        /// part count minus one. Subscriptions come after the first refresh, so that refresh plays
        /// no sound and shows no floating number.
        /// </summary>
        public void Init(BattleshipState _batteshipState, Color _hullPartColor, Team _team)
        {
            Reset();

            this.batteshipState = _batteshipState;
            this.life = this.batteshipState.BattleshipLife;
            this.team = _team;

            RefreshExistingHullParts(_team);
            RefreshHullPartsLife();

            UpdateArmoredHulls();

            life.OnLifeChange += OnLifeChangeCb;
            life.OnImmunityStatusChanged += UpdateArmoredHulls;

            background.color = hullPartGaugesUI[life.GetHullPartCount() - 1].DefaultColor.EDarken(.25f, .25f);

            RefreshMargin();

            lifeState = LifeState.high;
        }

        /// <summary>
        /// Only the player's bar is touched: 20 on the right while its highest gauge is selected
        /// during a fight, 12 otherwise; that gauge is selected only when every part above the base
        /// is intact.
        /// </summary>
        private void RefreshMargin()
        {
            if(batteshipState.Team == Team.player && life.GetHullPartCount() > 0)
            {
                //If the hull is selected and we are in a fight, the last hull has a bigger spacing to make it clickable
                if (hullPartGaugesUI[life.GetHullPartCount() - 1].State == HullPartUI.HullState.selected && GameState.MainScene == SceneName.Fight)
                {
                    layoutGroup.padding.right = 20;
                }
                else
                {
                    layoutGroup.padding.right = 12;
                }
            }
        }

        private void OnDestroy()
        {
            Reset();
        }

        /// <summary>
        /// Collects every gauge from the first broken part to the end of the gauge list, so
        /// deactivated gauges past the part count are included; with no broken part the list stays
        /// empty.
        /// </summary>
        public void FillWithBreakingHullPartUis(List<HullPartUI> _listToFill)
        {
            int hullPartIndex = life.GetFirstBrokenHullPartIndex();

            _listToFill.Clear();

            while (hullPartIndex > -1 && hullPartIndex < hullPartGaugesUI.Count)
            {
                _listToFill.Add(hullPartGaugesUI[hullPartIndex]);
                hullPartIndex++;
            }
        }

        private void OnLifeChangeCb(BattleshipLife _bsLife = null, float _amount = 0)
        {
            // The (int) cast means changes smaller than 1 in size, and the 0 sent by
            // SetMaxLifeToAllHullPart, get no sound or floating number; neither do changes once
            // every part is broken.
            bool lifeModified = (int)_amount != 0 && !(life.GetLastNonBrokenHullPartIndex() < 0);

            int nonBrokespartIndex = 0;

            if (lifeModified)
            {
                //Store the previous non broken hull reference, to trigger feedback on it after refreshing everything
                nonBrokespartIndex = Mathf.Max(0, life.GetLastNonBrokenHullPartIndex());
                // The model has already changed when this runs, so after a breaking hit this is
                // the part below the one that broke.
                previousNonBrokenHullPart = hullPartGaugesUI[nonBrokespartIndex];

                if (_amount > 0)
                {
                    if (IsEnemyLife)
                        WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipHullPartHealDamageEnemy);
                    else
                        WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipHullPartHealDamagePlayer);
                }
                else if (_amount < 0)
                {
                    if (IsEnemyLife)
                    {
                        WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipHullPartTakeDamageEnemy);
                    }
                    else
                        WwiseEventLinks.TriggerNamedLink(WwiseEventLinkNames.FightBattleshipHullPartTakeDamagePlayer);
                }
            }

            // Redraw order: activate gauges, update cursors and select states, then break the
            // gauges above the top intact part.
            RefreshExistingHullParts(team);
            RefreshHullPartsLife();
            
            UpdateHullPartBreaking();
            if (shipIsBurning)
                UpdateHullPartBurning();

            if (lifeModified)
            {
                // _amount is the signed delta, so the text shows e.g. -4 for damage.
                GaugeFeedback.CreateGaugeFeedback(_amount.ToString(), previousNonBrokenHullPart.transform as RectTransform, FeedbackColorType.Auto);
            }

            // Update the color of the background, which covers the area behind battleship hull parts
            if (hullPartGaugesUI.Count > 0)
            {
                // Falls back to gauge 0 when every part is broken.
                background.color = hullPartGaugesUI[Mathf.Max(0, life.GetLastNonBrokenHullPartIndex())].DefaultColor.EDarken(.25f, .25f);
                RefreshMargin();
            }

            RefreshLowLifeWarning();
        }

        private void RefreshLowLifeWarning()
        {
            if (team == Team.player)
            {
                // Only the high-to-low transition sends a notification, so repeated hits while
                // already low send one.
                bool wasInLowLife = lifeState == LifeState.low;
                bool isInLowLife = life.IsLowLife();

                if (!wasInLowLife && isInLowLife)
                {
                    if (Battlefield.HasInstance)
                        Battlefield.Instance.RequireNotification(NotificationType.HullStateCritical);
                }

                lifeState = isInLowLife ? LifeState.low : LifeState.high;

                if (lowlifeWarning != null)
                {
                    lowlifeWarning.SetActive(lifeState == LifeState.low);
                }
            }
        }

        /// <summary>
        /// Each initialized gauge gets its cursor and then one state: broken at 0%, selected if it
        /// is the top intact part, otherwise deselected.
        /// </summary>
        public void RefreshHullPartsLife()
        {
            for (int i = 0; i < life.GetHullPartCount(); i++)
            {
                if (i < hullPartGaugesUI.Count)
                {
                    if(hullPartGaugesUI[i].Initialized)
                    {
                        hullPartGaugesUI[i].UpdateLifeCursor(life.GetHullPartLife(i), life.GetHullPartMaxLife(i));
                        hullPartGaugesUI[i].UpdateLayout();

                        if(life.GetHullPartLifePercent(i) <= 0)
                        {
                            hullPartGaugesUI[i].TryBreak();
                        }
                        else if(i == life.GetLastNonBrokenHullPartIndex())
                        {
                            hullPartGaugesUI[i].TrySelect();
                        }
                        else
                        {
                            hullPartGaugesUI[i].TryDeselect();
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Hull Gauge UI Is NOT initialized: " + hullPartGaugesUI[i].name);
                    }
                }
                else
                {
                    Debug.LogWarning("Battleship has too many hull part for UI");
                }
            }

            RefreshMargin();
        }

        private void RefreshExistingHullParts(Team _team)
        {
            int i = 0;

            // Enable HullParts with activated status
            for (; i < life.GetHullPartCount(); i++)
            {
                if (i < hullPartGaugesUI.Count)
                {
                    HullPartUI currentHullPart = hullPartGaugesUI[i];

                    // Gauges already Initialized are left alone, so the team and immunity passed
                    // to Init are read only the first time; later immunity changes reach them
                    // through UpdateArmoredHulls.
                    if (!currentHullPart.Initialized)
                    {
                        bool immuneToBattleshipWeapons = life.IsImmuneToBattleshipWeapons(i);

                        currentHullPart.Activate();
                        currentHullPart.SetDefaultState();
                        currentHullPart.Init(_team, immuneToBattleshipWeapons);
                        currentHullPart.UpdateLayout();

                    }
                }
                else
                {
                    Debug.LogWarning("Battleship has too many hull part for UI");
                }
            }

            //Deactivate unnecessary HullParts
            for (; i < hullPartGaugesUI.Count; i++)
            {
                HullPartUI currentHullPart = hullPartGaugesUI[i];

                currentHullPart.Deactivate();
            }

            // Forces the layout now so sizes and positions are correct within the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }

        public void UpdateArmoredHulls()
        {
            // Walks every gauge, deactivated ones included, passing explicit indices so each gauge
            // shows its own part's immunity rather than the top part's.
            for (int i = 0; i < hullPartGaugesUI.Count; i++)
            {
                HullPartUI currentHullPart = hullPartGaugesUI[i];

                bool immuneToBattleshipWeapons = life.IsImmuneToBattleshipWeapons(i);
                currentHullPart.DisplayArmoredFeedback(immuneToBattleshipWeapons);
                currentHullPart.UpdateLayout();
            }
        }

        /// <summary>
        /// Returns null when every part is broken.
        /// </summary>
        public HullPartUI GetLastNonBrokenHullPartUI()
        {
            int index = life.GetLastNonBrokenHullPartIndex();
            if (index >= 0)
            {
                return hullPartGaugesUI[index];
            }
            return null;
        }

        public void UpdateHullPartBurning()
        {
            // Only the top intact gauge is set on fire.
            HullPartUI hullUI = GetLastNonBrokenHullPartUI();

            if (hullUI != null)
                hullUI.SetFireState();
        }

        public void UpdateHullPartBreaking()
        {
            // The list comes from a pool and must go back through Free at the end.
            List<HullPartUI> brokenHullParts = PoolList<HullPartUI>.Reserve();
            FillWithBreakingHullPartUis(brokenHullParts);
            foreach (HullPartUI hullPart in brokenHullParts)
            {
                hullPart.TryBreak();
            }

            //Trigger event of hullpart that has been updated for cascading animation to take effect
            if (OnHullPartUIUpdated != null)
            {
                // Listeners get the gauge of the part that takes the next damage, after the gauges
                // above it have been told to break.
                HullPartUI impactHull = GetLastNonBrokenHullPartUI();
                if (impactHull != null && impactHull != null)
                {
                    OnHullPartUIUpdated(impactHull);
                }
            }

            PoolList<HullPartUI>.Free(brokenHullParts);
        }
    }
}
