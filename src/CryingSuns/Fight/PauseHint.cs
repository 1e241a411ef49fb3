/*
 * Shows or hides a pause hint overlay whenever the battlefield pause status changes. At any moment
 * it drives a single DOTween sequence. Each new sequence kills the previous one first, so a show
 * and a hide never animate the same groups at once. The first show plays a splash: the pause icon
 * and the extra info fade in, then the splash scales and fades away while the main hint appears.
 * Later shows fade in only the main hint and the background. Every sequence runs on unscaled time,
 * so it still animates while the game is paused.
 */
using CryingSuns.Space;
using DG.Tweening;
using TMPro;
using UnityEngine;
using CryingSuns.UI;

namespace CryingSuns.Fight{

	public class PauseHint : MonoBehaviour{
		[SerializeField] private BattlefieldUI battlefieldUI;
		[SerializeField] private float delaySplashPauseIcon;
		[SerializeField] private float delaySplashAllInfo;
		[SerializeField] private float delaySplashDisapear;
		[SerializeField] private float scaleSplashDisapear;
		[SerializeField] private CanvasGroup backGround;
		[SerializeField] private CanvasGroup mainHint;
		[SerializeField] private RectTransform splashHintTransform;
		[SerializeField] private CanvasGroup splashPauseIcon;
		[SerializeField] private CanvasGroup splashOtherInfo;
		private Sequence currentSequence;
        
		/// <summary>
		/// Counts Show calls. Only the first call, when the count is zero, plays the splash.
		/// </summary>
		private int pauseCount = 0;

		private void Start(){
            this.battlefieldUI.OnPauseStatusChanged += this.OnPauseStatusChangedCb;
			// If the game is already paused when Start runs, no change event will arrive, so the
			// hint is shown at once.
			if(Battlefield.IsPaused){
				this.UpdateState();
			}
		}

		private void OnDestroy(){
            this.battlefieldUI.OnPauseStatusChanged -= this.OnPauseStatusChangedCb;
			KillSequence();
		}
        
		/// <summary>
		/// The argument is ignored. The state is read again from Battlefield.IsPaused.
		/// </summary>
		private void OnPauseStatusChangedCb(bool _pause){
			this.UpdateState();
		}

		private void UpdateState(){
			if(Battlefield.IsPaused){
				this.Show();
			}else{
				this.Hide();
			}
		}

		private void KillSequence(){
			if(currentSequence != null && currentSequence.IsActive()){
				// Kill(false) stops the tweens without completing them, so the alphas and the
				// scale stay wherever they were.
				currentSequence.Kill(false);
			}
			currentSequence = null;
		}

		public void Show(){
			TimingsConfiguration configuration = GameConfig.Configuration.TimingsConfiguration;
			mainHint.alpha = 0;
			splashPauseIcon.alpha = 0;
			splashOtherInfo.alpha = 0;
			backGround.alpha = 0;
			splashHintTransform.localScale = Vector3.one;
            
			KillSequence();
			currentSequence = DOTween.Sequence();
			// On the first show the main hint waits for the splash to start disappearing. For
			// example, with delaySplashDisapear at 2, it fades in from 2 s; on later shows it
			// starts at 0.
			float delaySplashHide = pauseCount == 0? delaySplashDisapear : 0;
			currentSequence.Insert(delaySplashHide, mainHint.DOFade(1, configuration.ShowingInfo));
			currentSequence.Insert(0, backGround.DOFade(1, configuration.ShowingInfo));
			if( pauseCount == 0){
				currentSequence.Insert(delaySplashPauseIcon, splashPauseIcon.DOFade(1, configuration.ShowingInfo));
				currentSequence.Insert(delaySplashAllInfo, splashOtherInfo.DOFade(1, configuration.ShowingInfo));
				currentSequence.Insert(delaySplashDisapear, splashHintTransform.DOScale(scaleSplashDisapear, configuration.HidingInfo));
				currentSequence.Insert(delaySplashDisapear, splashPauseIcon.DOFade(0, configuration.HidingInfo));
				currentSequence.Insert(delaySplashDisapear, splashOtherInfo.DOFade(0, configuration.HidingInfo));
			}
			// Makes the sequence ignore Time.timeScale, so it still plays while the battle is
			// paused.
			currentSequence.SetUpdate(true);
			pauseCount++;
		}
        
		/// <summary>
		/// The splash scale is not restored here. Show resets it to one before each sequence.
		/// </summary>
		public void Hide(){
			KillSequence();
			currentSequence = DOTween.Sequence();
			TimingsConfiguration configuration = GameConfig.Configuration.TimingsConfiguration;
            
			currentSequence.Insert(0, mainHint.DOFade(0, configuration.ShowingInfo));
			currentSequence.Insert(0, splashPauseIcon.DOFade(0, configuration.ShowingInfo));
			currentSequence.Insert(0, splashOtherInfo.DOFade(0, configuration.ShowingInfo));
			currentSequence.Insert(0, backGround.DOFade(0, configuration.ShowingInfo));
			currentSequence.SetUpdate(true);
		}

	}

}
