/*
 * Shows a boss super power's translated name, description and icon, all read from the power's
 * definition.
 */
using CryingSuns.Fight;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    public class BossSuperPowerInfoUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text bossSuperPowerName;
        [SerializeField] private TMP_Text bossSuperPowerDescription;
        [SerializeField] private Image bossSuperPowerIcon;
        private BossSuperPower bossSuperPower;

        public void AttachTo(BossSuperPower _bossSuperPower)
        {
            // Stored, but the labels are set once here and are not refreshed if the definition
            // changes later.
            this.bossSuperPower = _bossSuperPower;

            BossSuperPowerDefinition bsd = bossSuperPower.Definition;
            bossSuperPowerName.text = bsd.I18nName;
            bossSuperPowerDescription.text = bsd.I18nDescription;
            bossSuperPowerIcon.sprite = bsd.Icon;
        }
    }
}
