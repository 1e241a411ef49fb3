/*
 * Shows how many turns remain before the hostile alert reaches the sector entrance, and by how
 * many turns it has been delayed. During story premises RefreshTurnCounter hides the counter.
 * Otherwise it computes the remaining turns from configuration and the current turn.
 * RefreshCounter compares those values with the last ones seen. On a change it plays a DOTween
 * blip, swaps the text halfway through, and runs the callback at the end. Only one feedback
 * sequence exists at a time, and it is killed when replaced and on destroy.
 */
using CryingSuns.UI;
using CryingSuns.UITools;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace CryingSuns.Navigation {

	public class NavigationHostileCounter : MonoBehaviour {

		[SerializeField]
		private TMP_Text globalTurnCounter;

		[SerializeField]
		private CanvasGroup turnCounterFeedback;

		[SerializeField]
		private UIGroupManager incomingHolder;

		[SerializeField]
		private UIGroupManager incomingHolderDescription;

		[SerializeField]
		private UIGroupManager thereHolder;

		[SerializeField]
		private UIGroupManager thereHolderDescription;

		[SerializeField]
		private UIGroupManager delayedHolder;

		[SerializeField]
		private GameObject delayedIcon;

		[SerializeField]
		private TMP_Text delayedAmountText;

		private Sequence turnCounterFeedbackSequence;

		/// <summary>
		/// -1 means nothing has been seen yet. This makes the first refresh snap the holders into
		/// place without animation.
		/// </summary>
		private int lastTurnBeforeHostileSeen = -1;
		private int lastDelaySeen;

		private void CleanTurnCounterSequence() {
			if (turnCounterFeedbackSequence != null
				&& turnCounterFeedbackSequence.IsActive()) {
				// Kill(true) completes the sequence first, so its OnComplete still runs the
				// pending callback.
				turnCounterFeedbackSequence.Kill(true);
			}
			turnCounterFeedbackSequence = null;
		}

		public void HideDescription() {
			thereHolderDescription.InstantHide(false);
			incomingHolderDescription.InstantHide(false);
		}

		/// <summary>
		/// The callback always runs: immediately when hidden or unchanged, or at the end of the
		/// animation. _fromStart also applies the delay display at once.
		/// </summary>
		public void RefreshTurnCounter(UnityAction _callback = null, bool _fromStart = false) {

			if (GameState.CurrentSaveState.StoryProgression.IsInStoryPremises) {
				GameState.CurrentRunState.alertChangesSeen = true;
				gameObject.SetActive(false);
				if (_callback != null) {
					_callback();
				}
			}
			else {
				gameObject.SetActive(true);
				// A negative registered change counts as a delay. For example, -2 gives 2 turns
				// delayed, and +1 gives 0.
				int delayed = Mathf.Max(0, -GameState.CurrentRunState.alertChangesRegistered);

				// For example, a configured value of 8 at turn 5 gives 3. Once the current turn
				// reaches the configured value, the result is 0 or negative.
				int turnBeforeHostile = GameConfig.Configuration.NavigationConfiguration.turnsBeforeHostileAtEntrance - GameState.CurrentRunState.CurrentSectorNavigationModel.CurrentTurn;
				RefreshCounter(turnBeforeHostile, delayed, _callback);
				if (_fromStart) {
					RefreshDelayed(delayed);
				}
			}
		}

		public void RefreshDelayed(int _turnDelayed) {
			// A positive delay shows the delayed holder and dims both alert holders to half alpha.
			// Otherwise full alpha is restored.
			if (_turnDelayed > 0) {
				delayedIcon.SetActive(true);
				delayedHolder.Show(-1);
				incomingHolder.CanvasGroup.alpha = 0.5f;
				thereHolder.CanvasGroup.alpha = 0.5f;
			}
			else {
				delayedIcon.SetActive(false);
				incomingHolder.CanvasGroup.alpha = 1;
				thereHolder.CanvasGroup.alpha = 1;
				delayedHolder.Hide(0);
			}

			delayedAmountText.text = _turnDelayed.ToString();
		}

		private void RefreshCounter(int _turnBeforeHostile, int _turnDelayed, UnityAction _callback) {

			GameState.CurrentRunState.alertChangesSeen = true;

			bool isNewAlert = lastTurnBeforeHostileSeen != _turnBeforeHostile;
			bool alertWasAlreadyRegistered = lastTurnBeforeHostileSeen >= 0;
			bool counterIsVisible = _turnBeforeHostile > 0;

			bool delayedChanged = lastDelaySeen != _turnDelayed;
			bool incrementationDelay = lastDelaySeen < _turnDelayed;

			// if here IS coming and was registered as incoming
			if (!alertWasAlreadyRegistered && counterIsVisible) {
				thereHolder.InstantHide(false);
				thereHolderDescription.InstantHide(false);
				incomingHolder.InstantShow();
			}
			// if here IS NOT coming and was not registered as here
			else if (!alertWasAlreadyRegistered && !counterIsVisible) {
				thereHolder.InstantShow();
				incomingHolder.InstantHide(false);
				incomingHolderDescription.InstantHide(false);
			}

			// For example, a last value of 3 and a new value of 2 with an unchanged delay counts
			// as a new alert. A delay that grew flashes the primary colour; any other change
			// flashes the critical colour.
			if (isNewAlert || delayedChanged) {

				Color flashColor;
				if (incrementationDelay) {
					flashColor = GameConfig.Configuration.ColorsConfiguration.PrimaryColor;
				}
				else {
					flashColor = GameConfig.Configuration.ColorsConfiguration.CriticalColorDefault;
				}

				// clean sequence
				CleanTurnCounterSequence();

				turnCounterFeedbackSequence = DOTween.Sequence();
				// The first blip runs from 0 to 0.75 s and scales to 2. The callback swaps the
				// value at 0.75 s. The second blip runs from 0.75 to 1.75 s and scales to 3.
				turnCounterFeedbackSequence.Insert(0, BuildBlipSequence(0.75f, flashColor, 2));

				// switch value
				turnCounterFeedbackSequence.AppendCallback(() => {
					globalTurnCounter.text = _turnBeforeHostile.ToString();
					RefreshDelayed(_turnDelayed);
				});

				// blip increased
				turnCounterFeedbackSequence.Append(BuildBlipSequence(1.0f, flashColor, 3));

				turnCounterFeedbackSequence.OnComplete(() => {
					// When no turns remain, the view switches to the there holder only after the
					// animation.
					if (!counterIsVisible) {
						thereHolder.Show(-1);
						incomingHolder.Hide(0);
					}

					if (_callback != null) {
						_callback();
					}

				});
				// Recorded immediately rather than on completion, so a refresh during the
				// animation compares against the new values.
				lastTurnBeforeHostileSeen = _turnBeforeHostile;
				lastDelaySeen = _turnDelayed;
			}
			else if (_callback != null) {
				_callback();
			}
		}

		public Sequence BuildBlipSequence(float _duration, Color _color, float _scale) {
			// Both blips share one feedback object. It is reset here at build time and again when
			// each blip starts, then hidden and reset when each blip ends.
			turnCounterFeedback.gameObject.SetActive(true);
			turnCounterFeedback.alpha = 1;
			turnCounterFeedback.transform.localScale = Vector3.one;
			var images = turnCounterFeedback.GetComponentsInChildren<UnityEngine.UI.Image>();
			foreach (var image in images) {
				image.color = _color;
			}

			Sequence seq = DOTween.Sequence();
			seq.OnStart(() => {
				turnCounterFeedback.gameObject.SetActive(true);
				turnCounterFeedback.alpha = 1;
				turnCounterFeedback.transform.localScale = Vector3.one;
			});
			seq.Insert(0, turnCounterFeedback.transform.DOScale(_scale, _duration).SetEase(Ease.OutQuad));
			seq.Insert(0, turnCounterFeedback.DOFade(0, _duration).SetEase(Ease.InQuad));

			seq.OnComplete(() => {
				turnCounterFeedback.alpha = 1;
				turnCounterFeedback.transform.localScale = Vector3.one;
				turnCounterFeedback.gameObject.SetActive(false);
			});
			return seq;
		}
		/// <summary>
		/// Completes rather than drops a running sequence, so a pending callback still fires.
		/// </summary>
		private void OnDestroy() {
			CleanTurnCounterSequence();
		}
    }
}
