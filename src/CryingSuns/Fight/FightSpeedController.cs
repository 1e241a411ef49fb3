/*
 * Drives the battle-speed bar. Three buttons ask Battlefield for pause, normal play or fast
 * forward, each only if BattlefieldUI.Instance.CanChangeSpeed allows it. Every frame the icon
 * matching the current speed gets the primary colour and the others get the deactivated colour.
 * Show and Hide use a UIGroupManager that must sit on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using CryingSuns.UITools;
using CryingSuns.Tools;

namespace CryingSuns.Fight
{
	public class FightSpeedController : MonoBehaviour
	{
		[SerializeField] Image pauseImage;
		[SerializeField] Image playImage;
		[SerializeField] Image fastForwardImage;

		public void RefreshSpeedImages()
		{
			var colorsConfig = GameConfig.Configuration.ColorsConfiguration;
			// All three icons are dimmed first, so if no speed state matches they all stay dimmed.
			pauseImage.color = colorsConfig.DefaultDeactivated;
			playImage.color = colorsConfig.DefaultDeactivated;
			fastForwardImage.color = colorsConfig.DefaultDeactivated;

			Image current = null;
			if (Battlefield.IsPaused)
			{
				current = pauseImage;
			}
			else if (Battlefield.IsPlayingNormalSpeed)
			{
				current = playImage;
			}
			else if (Battlefield.IsFastForward)
			{
				current = fastForwardImage;
			}
			if (current != null)
			{
				current.color = colorsConfig.PrimaryColor;
			}
		}

        /// <summary>
        /// Polling each frame shows the current speed whatever changed it, not only these buttons.
        /// </summary>
        private void Update()
        {
			RefreshSpeedImages();
		}


		public void BUTTON_play()
		{
			// Focus moves before the speed check, so it happens even when the change is refused.
			LoseFocus();
			if (BattlefieldUI.Instance.CanChangeSpeed()) Battlefield.SetNormalSpeed();
		}
		public void BUTTON_pause()
		{
			LoseFocus();
			if (BattlefieldUI.Instance.CanChangeSpeed()) Battlefield.Pause(false);
		}
		public void BUTTON_fastForward()
		{
			LoseFocus();
			if (BattlefieldUI.Instance.CanChangeSpeed()) Battlefield.FastForward();
		}

		
		public void Hide()
		{
			GetComponent<UIGroupManager>().Hide(0);
		}
		public void Show()
		{
			GetComponent<UIGroupManager>().Show();
		}
		private void LoseFocus()
		{
			// Selecting this controller's own GameObject takes selection away from the clicked
			// button.
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}
}
