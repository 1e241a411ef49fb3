/*
 * Builds one vital widget per expedition member and plays queued damage on them as a single timed
 * sequence. InitFromExpedition clears both holders, adds the hero widget shown instantly, then
 * adds commando widgets revealed one after another. OnTeamVitalsDisplayed fires once the last
 * commando's widget has finished showing. UpdateDamages spreads one animation per unshown damage
 * across a DOTween sequence, raising OnOneDamageShown for each hit and OnAllDamageShown at the
 * end, and hands the sequence to TimeManager.
 */
using System.Collections.Generic;
using CryingSuns.Tools;
using CryingSuns.UITools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
    public class TeamVitalsController : UIGroupManager
    {
        [SerializeField]
        private CommandoVitalViz commandoVitalPrefab;
        [SerializeField]
        private CommandoVitalViz heroVitalPrefab;

        [SerializeField]
        private ExpeditionIndicatorOfficerUI heroIndicatorViz;
        [SerializeField]
        private Transform commandoVitalHolder;
        [SerializeField]
        private Transform heroVitalHolder;

        [SerializeField]
        private float oneDamageDuration;

        private IHurtable hero;
        /// <summary>
        /// The hero is stored here too, so HasDamagesToDisplay and UpdateDamages cover the hero
        /// along with the commandos.
        /// </summary>
        private Dictionary<IHurtable, CommandoVitalViz> commandosInTeam = new Dictionary<IHurtable, CommandoVitalViz>();

        private ExpeditionProgress expeditionProgress;

        private const int MAX_DISPLAYED_LINES = 5;
        private const float VITAL_APPARITION_DELAY = 0.1f;

        public event UnityAction OnAllDamageShown;
        public event UnityAction<CommandoVitalViz> OnOneDamageShown;
        public event UnityAction OnTeamVitalsDisplayed;

        public void InitFromExpedition(ExpeditionProgress _expedition)
        {
            HierarchyTools.DestroyChildren(commandoVitalHolder);
            HierarchyTools.DestroyChildren(heroVitalHolder);
            commandosInTeam.Clear();

            expeditionProgress = _expedition;
            Show(-1f);
            AddHero(expeditionProgress.LeadingOfficer);
            // Expects at least one commando, because the completion hook is attached to the last
            // one added.
            CommandoVitalViz lastAdded = null;
            foreach (var commando in expeditionProgress.CommandosInExpedition)
            {
                lastAdded = AddCommando(commando);
            }

            lastAdded.OnGroupShown += OnLastVitalDisplayedCb;
            // Rebuilds the holder's layout now rather than waiting for the next layout pass, so
            // the new widgets are placed at once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(commandoVitalHolder as RectTransform);
        }

        private void OnLastVitalDisplayedCb(UIGroupManager _vital)
        {
            // Unsubscribes itself so the event fires once per initialisation.
            _vital.OnGroupShown -= OnLastVitalDisplayedCb;
            OnTeamVitalsDisplayed?.Invoke();
        }

        private void AddHero(PlayerStatus.OfficerState _hero)
        {
            hero = _hero;
            CommandoVitalViz newVital = Instantiate(heroVitalPrefab, heroVitalHolder);
            commandosInTeam.Add(hero, newVital);
            heroIndicatorViz.AttachTo(_hero, expeditionProgress.ExpeditionModel, true);
            newVital.InitWithCommando(hero);
            newVital.LoadHeroVisual(_hero);
            newVital.InstantShow();

            heroIndicatorViz.GetComponent<UIGroupManager>().Show(-1f);
        }

        private CommandoVitalViz AddCommando(IHurtable _newCommando)
        {
            CommandoVitalViz newVital = Instantiate(commandoVitalPrefab, commandoVitalHolder);

            // A commando that is also the leading officer, or is listed twice, trips this assert
            // before Add would throw on the duplicate key.
            Assert.IsFalse(commandosInTeam.ContainsKey(_newCommando), "The commando was already added to the team");

            commandosInTeam.Add(_newCommando, newVital);
            newVital.InitWithCommando(_newCommando);
            newVital.InstantHide(false);
            // Count already includes the hero and this commando, so at a speed-up factor of 1 the
            // first commando waits 0.2 s and the next 0.3 s; at factor 2 these become 0.1 s and
            // 0.15 s.
            newVital.Show(commandosInTeam.Count * VITAL_APPARITION_DELAY / TimeManager.Instance.UserSpeedupTimeFactor);
            return newVital;
        }

        public bool HasDamagesToDisplay
        {
            get
            {
                foreach (CommandoVitalViz v in commandosInTeam.Values)
                {
                    if (v.HasUnshownDamages)
                        return true;
                }

                return false;
            }
        }

        public void UpdateDamages()
        {
            // Each vital appears once per unshown damage, so one with three damages is listed
            // three times. Shuffling then interleaves hits across members.
            List<CommandoVitalViz> commandosWithDamageToShow = new List<CommandoVitalViz>();
            int totalDamages = 0;
            foreach (CommandoVitalViz vitalViz in commandosInTeam.Values)
            {
                if (vitalViz.HasUnshownDamages)
                {
                    totalDamages += vitalViz.UnshownDamagesCount;
                    for (int i = 0; i < vitalViz.UnshownDamagesCount; i++)
                    {
                        commandosWithDamageToShow.Add(vitalViz);
                    }
                }
            }
            commandosWithDamageToShow.EShuffle(new SeededRandomizer());

            // For example, 4 damages with oneDamageDuration 0.3 give a 1.2 s sequence.
            float sequenceDuration = oneDamageDuration * totalDamages;
            Sequence seq = DOTween.Sequence();
            if (totalDamages > 0)
            {
                RandomDistributor distributor = RandomDistributor.Request(totalDamages, sequenceDuration, 0.2f, oneDamageDuration * 3, -1);
                float total = 0f;
                foreach (CommandoVitalViz vitalViz in commandosWithDamageToShow)
                {
                    // Accumulating the distributor's values gives each hit its insert time in the
                    // sequence.
                    total += distributor.Generate();
                    seq.Insert(total, vitalViz.UpdateOneDamageAnim());
                    // The foreach variable is fresh on each iteration, so every callback receives
                    // its own vital.
                    seq.InsertCallback(total, () => { OnOneDamageShown?.Invoke(vitalViz); });
                }
            }

            // This callback is inserted even with no damage, at time 0, so listeners still get
            // OnAllDamageShown.
            seq.InsertCallback(sequenceDuration, () => { OnAllDamageShown?.Invoke(); });
            // Registering with TimeManager lets the user speed-up factor apply to this sequence.
            TimeManager.Instance.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, seq);
        }
    }
}
