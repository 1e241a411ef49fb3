/*
 * Shows a critical effect's translated name and description and, for an effect with a timer,
 * mirrors its completion as the fill amount of the timer image when one is assigned. AttachTo
 * drops any earlier effect through Detach before taking the new one, then subscribes to its timer
 * event. Detach also runs on destroy, so the effect stops calling back into a destroyed panel.
 */
using CryingSuns.Fight;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.UI
{
    /// <summary>
    /// The info popup's panel for a critical effect: its name, its description and, for a timed effect, how far its
    /// timer has gone.
    /// </summary>
    public class CriticalInfoPanelUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text criticalName;
        [SerializeField] private TMP_Text criticalDescription;
        [SerializeField] private Image timerCompletion;
        private CriticalEffect criticalEffect;

        public void AttachTo(CriticalEffect _criticalEffect)
        {
            Detach();
            criticalEffect = _criticalEffect;

            criticalName.text = criticalEffect.TranslatedName();
            criticalDescription.text = criticalEffect.TranslatedDescription();

            if (timerCompletion != null)
            {
                timerCompletion.gameObject.SetActive(criticalEffect.HasTimer);
                if (criticalEffect.HasTimer)
                {
                    // Fills the image at once so it shows the current completion before the first
                    // timer event.
                    OnTimerChangedCb(criticalEffect);
                    criticalEffect.OnTimerChanged += OnTimerChangedCb;
                }
            }
        }

        private void OnDestroy()
        {
            Detach();
        }

        private void Detach()
        {
            if (criticalEffect != null)
            {
                criticalEffect.OnTimerChanged -= OnTimerChangedCb;
                criticalEffect = null;
            }
        }

        private void OnTimerChangedCb(CriticalEffect _criticalEffect)
        {
            timerCompletion.fillAmount = _criticalEffect.TimerCompletion;
        }
    }
}
