/*
 * Keeps three difficulty toggles and the current run's difficulty in step. Each toggle handler
 * acts only when its toggle turns on and passes its difficulty to ChangeDifficulty.
 * ChangeDifficulty writes the new value to both the save state and the run state, redraws the
 * toggles and raises OnDifficultyChanged. RefreshDifficulty can also be called alone to set the
 * toggles from the run state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CryingSuns.Tools;

namespace CryingSuns
{
    public class DifficultyController : MonoBehaviour
    {
        [SerializeField]
        Toggle easyToggle;

        [SerializeField]
        Toggle normalToggle;

        [SerializeField]
        Toggle hardToggle;

        public event UnityAction OnDifficultyChanged;

        /// <summary>
        /// Only this handler checks its toggle reference before reading it.
        /// </summary>
        public void OnEasyToggleChanged()
        {
            if (easyToggle && easyToggle.isOn)
            {
                ChangeDifficulty(Difficulty.Easy);
            }
        }

        public void OnNormalToggleChanged()
        {
            if (normalToggle.isOn)
            {
                ChangeDifficulty(Difficulty.Normal);
            }
        }

        public void OnHardToggleChanged()
        {
            if (hardToggle.isOn)
            {
                ChangeDifficulty(Difficulty.Hard);
            }
        }

        private void ChangeDifficulty(Difficulty _difficulty)
        {
            // Choosing the current difficulty again changes nothing and raises no event.
            if (GameState.CurrentRunState.RunDifficulty != _difficulty)
            {
                GameState.CurrentSaveState.SetDifficulty(_difficulty);

                GameState.CurrentRunState.SetDifficulty(_difficulty);
                // The run state is updated before the toggles are set, so a toggle callback this
                // triggers sees the new difficulty and stops at the check above.
                RefreshDifficulty();             
                OnDifficultyChanged?.Invoke();
            }
        }

        public void RefreshDifficulty()
        {
            switch (GameState.CurrentRunState.RunDifficulty)
            {
                case Difficulty.Easy:
                    easyToggle.isOn = true;
                    break;
                case Difficulty.Normal:
                    normalToggle.isOn = true;
                    break;
                case Difficulty.Hard:
                    hardToggle.isOn = true;
                    break;
                // An unknown difficulty turns every toggle off and fails an assertion.
                default:
                    easyToggle.isOn = false;
                    normalToggle.isOn = false;
                    hardToggle.isOn = false;
                    UnityEngine.Assertions.Assert.IsFalse(true, $"Cannot RefreshDifficulty from {GameState.CurrentRunState.CurrentDifficulty}");
                    break;
            }           
        }
    }
}
