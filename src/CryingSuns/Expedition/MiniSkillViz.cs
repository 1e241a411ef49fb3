/*
 * Shows a fixed row of skill indicators for an attached officer. Each refresh hides them all, then
 * turns on the one matching each skill the officer has. GetVisualOrder maps each skill to a slot
 * in the indicator list, so the list needs at least nine entries laid out in that order.
 */
using CryingSuns.PlayerStatus;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Expedition
{
    public class MiniSkillViz : OfficerStateAttachable
    {
        #region properties
        [SerializeField] private List<GameObject> allSkillIndicators = null;
        #endregion properties

        #region initialization 
        /// <summary>
        /// Nothing to set up; all display work happens on refresh.
        /// </summary>
        protected override void _Init()
        {
        }
        #endregion initialization

        #region internal updates
        protected override void _Refresh()
        {
            // hide all
            foreach (GameObject _obj in allSkillIndicators)
            {
                _obj.SetActive(false);
            }

            // show skills
            if (attachedObject != null)
            {
                foreach (OfficerSkill _skill in attachedObject.Skills)
                {
                    allSkillIndicators[GetVisualOrder(_skill)].SetActive(true);
                }
            }
        }
        #endregion internal updates

        #region externalAPI
        /// <summary>
        /// Slots group as 0-2 Piloting, Fight, Demolition; 3-5 Persuasion, SharpSenses, Discretion;
        /// 6-8 Erudition, Hack, Engineering. An unlisted skill trips an assertion and falls back to
        /// slot 1.
        /// </summary>
        private int GetVisualOrder(OfficerSkill _skill)
        {
            switch (_skill)
            {
                case OfficerSkill.Piloting:
                    return 0;
                case OfficerSkill.Demolition:
                    return 2;
                case OfficerSkill.Fight:
                    return 1;

                case OfficerSkill.Hack:
                    return 7;
                case OfficerSkill.Engineering:
                    return 8; 
                case OfficerSkill.Erudition:
                    return 6;

                case OfficerSkill.Persuasion:
                    return 3;
                case OfficerSkill.SharpSenses:
                    return 4; 
                case OfficerSkill.Discretion:
                    return 5; 

                default:
                    Assert.IsTrue(false, "GetVisualOrder: unknown skill " + _skill);
                    return 1;
            }    
        }

        #endregion externalAPI

        /// <summary>
        /// No state to clear; the next refresh redraws from scratch.
        /// </summary>
        protected override void _Reset()
        {
        }
    }
}
