/*
 * Shows an auxiliary system's translated name and description, with the icon taken from its
 * definition.
 */
using UnityEngine;
using CryingSuns.PlayerStatus;
using TMPro;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    public class AuxiliarySystemInfoUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text auxSysName;
        [SerializeField] private TMP_Text auxSysDescription;
        [SerializeField] private Image auxSysIcon;
        private IAuxiliarySystem auxSystem;

        public void AttachTo(IAuxiliarySystem _auxSystem)
        {
            this.auxSystem = _auxSystem;

            // The text comes from the system itself; only the sprite comes from its definition.
            AuxiliarySystemDefinition bsd = auxSystem.GetDefinition();
            auxSysName.text = auxSystem.I18nName;
            auxSysDescription.text = auxSystem.I18nDescription;
            auxSysIcon.sprite = bsd.Icon;
        }
    }
}
