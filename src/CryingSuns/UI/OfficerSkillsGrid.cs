/*
 * Shows the nine officer skills as a fixed grid of SkillViz slots and lights up the ones an
 * officer has, tinted with the team's colour. Slots are bound to their skills lazily on the first
 * LoadSkills call, and SkillsInitialized keeps that binding from happening twice. As an
 * OfficerStateAttachable, the grid refreshes from its attached object's skills and team; its init
 * and reset hooks do nothing.
 */
using System.Collections.Generic;
using CryingSuns.Expedition;
using CryingSuns.PlayerStatus;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    public class OfficerSkillsGrid : OfficerStateAttachable
    {
        [SerializeField] private Image background;
        /// <summary>
        /// Filled once by EnsureSkillsInitialized and empty before that, so HideToolTip has nothing
        /// to hide until skills have been loaded.
        /// </summary>
        private List<SkillViz> existingSkills = new List<SkillViz>();
        public bool SkillsInitialized { get; private set; }
        [Header("Soldier")]
        [SerializeField] private SkillViz piloting;
        [SerializeField] private SkillViz fight;
        [SerializeField] private SkillViz demolition;
        [Header("Spy")]
        [SerializeField] private SkillViz persuasion;
        [SerializeField] private SkillViz sharpSenses;
        [SerializeField] private SkillViz discretion;
        [Header("Scientist")]
        [SerializeField] private SkillViz erudition;
        [SerializeField] private SkillViz hack;
        [SerializeField] private SkillViz engineering;

        private void EnsureSkillsInitialized()
        {
            if (!SkillsInitialized)
            {
                existingSkills.Add(piloting);
                existingSkills.Add(demolition);
                existingSkills.Add(fight);
                existingSkills.Add(hack);
                existingSkills.Add(engineering);
                existingSkills.Add(erudition);
                existingSkills.Add(persuasion);
                existingSkills.Add(sharpSenses);
                existingSkills.Add(discretion);

                // Each slot is bound to its skill with a null first argument; LoadSkills later
                // compares against sv.OfficerSkill.
                piloting.SetSkill(null, OfficerSkill.Piloting);
                demolition.SetSkill(null, OfficerSkill.Demolition);
                fight.SetSkill(null, OfficerSkill.Fight);
                hack.SetSkill(null, OfficerSkill.Hack);
                engineering.SetSkill(null, OfficerSkill.Engineering);
                erudition.SetSkill(null, OfficerSkill.Erudition);
                persuasion.SetSkill(null, OfficerSkill.Persuasion);
                sharpSenses.SetSkill(null, OfficerSkill.SharpSenses);
                discretion.SetSkill(null, OfficerSkill.Discretion);

                SkillsInitialized = true;
            }
        }

        /// <summary>
        /// For each slot, scans _skills for a match: present skills are shown active and all others
        /// inactive, both in the team colour at half alpha. Duplicates change nothing, and an empty
        /// sequence turns every slot inactive. _skills is enumerated once per slot, nine times in
        /// all.
        /// </summary>
        public void LoadSkills(IEnumerable<OfficerSkill> _skills, Team _team)
        {
            EnsureSkillsInitialized();
            foreach (SkillViz sv in existingSkills)
            {
                bool found = false;
                foreach (var skill in _skills)
                {
                    if (skill == sv.OfficerSkill)
                    {
                        found = true;
                        break;
                    }
                }
                sv.SetInstantActiveState(found, _team.GetTeamColor().EWithAlpha(.5f));
            }
            // The background takes the team's background colour when one is assigned.
            if (background != null)
                background.color = _team.GetTeamBgColor();
        }

        public void HideToolTip()
        {
            foreach (var sv in existingSkills)
            {
                sv.HideToolTip();
            }
        }

        protected override void _Init()
        {

        }

        protected override void _Refresh()
        {
            // With nothing attached, the grid is left as it was.
            if (attachedObject != null)
                LoadSkills(attachedObject.Skills, attachedObject.Team);
        }

        protected override void _Reset()
        {

        }
    }
}
