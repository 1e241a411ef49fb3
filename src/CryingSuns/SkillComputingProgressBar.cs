/*
 * Shows a 0 to 1 progress value as an image fill and a percentage label.
 */
using UnityEngine;
using CryingSuns;
using UnityEngine.UI;
using CryingSuns.Tools;
using TMPro;

namespace CryingSuns {
    public class SkillComputingProgressBar : MonoBehaviour {

#pragma warning disable 0649
        [SerializeField]
        private Image progressBar;

        [SerializeField]
        private TextMeshProUGUI percentageText;
#pragma warning restore 0649

        public void SetValue(float _percent) {
            this.progressBar.fillAmount = _percent;
            // The cast truncates, so 0.999 shows as 99%.
            this.percentageText.text = ((int)(_percent * 100)) + "%";
        }
    }
}
