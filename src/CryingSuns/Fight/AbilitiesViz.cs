/*
 * Shows a squadron's abilities in a fixed set of preset widget slots. Init fills the first slots
 * in order, hides the rest, and shows a placeholder when the list is empty. TimedAbilityViz then
 * finds the slot holding a timed ability.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Fight
{
    public class AbilitiesViz : MonoBehaviour
    {
        [SerializeField] private List<AbilityViz> abilityVizList;
        [SerializeField] private GameObject noAbility;

        public AbilityViz TimedAbilityViz
        {
            get
            {
                // The scan includes hidden slots, so it checks whatever ability each slot last
                // received. It returns null when no slot matches.
                foreach (var abilityViz in abilityVizList)
                {
                    if (abilityViz.HcoAbilityName.IsTimed())
                    {
                        return abilityViz;
                    }
                }
                return null;
            }
        }

        public void Init(IList<HcoAbilityName> _abilityKindList, bool showAbilityViz, PlayerStatus.Team _team, SquadronDefinition _def)
        {
            // NoAbility
            if (noAbility != null)
            {
                // The placeholder appears only when there are no abilities and showAbilityViz is
                // true.
                if (_abilityKindList.Count == 0) noAbility.SetActive(showAbilityViz);
                else noAbility.SetActive(false);
            }

            // AbilityList
            for (int i = 0; i < abilityVizList.Count; i++)
            {
                // Extra slots are hidden, and extra abilities are not shown. E.g. with 3 slots and
                // 2 abilities, slots 0 and 1 are filled and slot 2 is hidden.
                if (i < _abilityKindList.Count)
                {
                    abilityVizList[i].Init(_abilityKindList[i], _team, _def);
                    abilityVizList[i].gameObject.SetActive(showAbilityViz);
                }
                else
                {
                    abilityVizList[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
