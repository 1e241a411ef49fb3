/*
 * Shows the icon of one configured skill for a linked officer, in its normal state when the
 * officer has the skill and deactivated otherwise. The icon is created from a prefab definition
 * whose name is built from the skill, only on the first link; later links just update its state.
 */
using CryingSuns.PlayerStatus;
using CryingSuns.UI;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Expedition
{
    public class OfficerSkillUi : MonoBehaviour
    {
        #region properties
        [SerializeField] private OfficerSkill skill;
        private IconPrefab icon = null;
        private OfficerState linkedOfficer = null;
        #endregion properties

        public OfficerSkill Skill
        {
            get
            {
                return skill;
            }
        }

        public void LinkTo(OfficerState _officer)
        {
            linkedOfficer = _officer;
            if (icon == null)
            {
                UpdateIcon();
            }
            UpdateVisualState();
        }
        private void UpdateVisualState()
        {
            // Needs a linked officer; only LinkTo calls this, right after setting one.
            if (linkedOfficer.HasSkill(skill))
            {
                icon.SetNormalState();
            }
            else
            {
                icon.SetDeactivatedState();
            }
        }

        private void UpdateIcon()
        {
            // For Hack, this looks up "SkillHackIcon".
            PrefabDefinition iconPrefabDef = GameConfig.GetDefinition<PrefabDefinition>(DatabaseType.Prefabs, "Skill" + skill + "Icon");
            icon = iconPrefabDef.InstantiateIn<IconPrefab>(transform);
        }
    }
}
