/*
 * A top-bar button that switches between the star map and the system view. Each frame it checks
 * GameState.MainScene and, when the scene changes, swaps the icons and scrambles the label between
 * two localized strings. A click asks the command center for the other mode. Activate and
 * Deactivate set interactivity and colors, the glow methods toggle a blink effect, and the single
 * label tween is killed before it is replaced and on destroy.
 */
using CryingSuns.Tools.Internationalization;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns
{
	public class ToggleStarMap: MonoBehaviour
	{
		/// <summary>
		/// Searches the scene on every access.
		/// </summary>
		CommandCenterController CommandCenterController => FindObjectOfType<CommandCenterController>();

		[SerializeField] Image   border;
		[SerializeField] GameObject StarMapIcon;
		[SerializeField] GameObject CloseIcon;
		[SerializeField] TextMeshProUGUI   buttonText;
        [SerializeField] UIGraphicColorBlink colorBlink;
		
		SceneName lastScene;
		Tween buttonAnimTween;
		
		void Start()
		{
			StopGlowing();
			// Set before RefreshUI so the next Update does not refresh again.
			lastScene = GameState.MainScene;
			RefreshUI();
			CommandCenterController.Instance.RefreshToggleStarMap();
		}
		
		void Update()
		{
			// Compares before updating lastScene, so each scene change refreshes once.
			if (lastScene != GameState.MainScene)
				RefreshUI();
			lastScene = GameState.MainScene;
		}
		
		public void RefreshUI()
		{
			// Any scene other than Navigation counts as exploration mode.
			if (GameState.MainScene == SceneName.Navigation)
				SetInNavigationMode();
			else
				SetInExplorationMode();
		}

		public void OnStarmapButtonClick()
		{
			// From Exploration it opens navigation; from any other scene, Navigation included, it
			// returns to the system view.
			if (GameState.MainScene == SceneName.Exploration)
				CommandCenterController.SetNavigationMode();
			else
				CommandCenterController.SetSystemViewMode();
		}

		public void Activate()
		{
			GetComponent<Button>().interactable = true;
			border.color = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
			buttonText.color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
			StarMapIcon.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
			CloseIcon.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.DefaultNeutral;
		}
		
		public void Deactivate()
		{
			GetComponent<Button>().interactable = false;
			border.color = GameConfig.Configuration.ColorsConfiguration.DefaultDeactivated;
			buttonText.color = GameConfig.Configuration.ColorsConfiguration.DefaultDeactivated;
			StarMapIcon.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.DefaultDeactivated;
			CloseIcon.GetComponent<Image>().color = GameConfig.Configuration.ColorsConfiguration.DefaultDeactivated;
		}

		void CleanButtonAnimTween()
		{
			if (buttonAnimTween != null && buttonAnimTween.IsActive())
				buttonAnimTween.Kill();
			buttonAnimTween = null;
		}

		void OnDestroy()
		{
			CleanButtonAnimTween();
		}

		public void SetInNavigationMode()
		{
			StarMapIcon.SetActive(false);
			CloseIcon.SetActive(true);
			CleanButtonAnimTween();
			// Over 0.5 s, scrambles the label from the leave-system text to the exit-star-map
			// text, with rich text on and any characters used for scrambling.
			buttonAnimTween = DOTween.To(() => i18n.t("cs.ui.topHud.leaveSystem"), x => buttonText.text = x, i18n.t("cs.ui.topHud.exitstarmap"), 0.5f).SetOptions(true, ScrambleMode.All);
		}
		
		public void SetInExplorationMode()
		{
			StarMapIcon.SetActive(true);
			CloseIcon.SetActive(false);
			CleanButtonAnimTween();
			// The reverse of the navigation tween, ending on the leave-system text.
			buttonAnimTween = DOTween.To(() => i18n.t("cs.ui.topHud.exitstarmap"), x => buttonText.text = x, i18n.t("cs.ui.topHud.leaveSystem"), 0.5f).SetOptions(true, ScrambleMode.All);
		}

        public void StartGlowing()
        {
	        // The object is activated before blinking starts; StopGlowing stops the blink before
	        // deactivating it.
	        colorBlink.gameObject.SetActive(true);
	        colorBlink.StartBlinking();
        }

        public void StopGlowing()
        {
            colorBlink.StopBlinking();
            colorBlink.gameObject.SetActive(false);
        }
    }
} // End of namespace CryingSuns
