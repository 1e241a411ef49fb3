/*
 * Post-processes the camera image through the fading shader, passing fadingRatio and the fade
 * colour on every rendered frame, and animates that ratio with DOTween. Single fades run through
 * currentTween, and the chain of fade out, wait and fade in runs through ellipsisSequence. Each is
 * killed before a new one of its kind starts. Completion is reported both to per-call callbacks
 * and to the two public events.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns.Rendering {
	public class FadingImageEffects : MonoBehaviour {

		[SerializeField]
		private Shader fadingShader;

		[SerializeField]
		[Range( 0.0f, 1.0f )]
		private float fadingRatio;

		[SerializeField]
		private Color fadingColor = Color.black;

		private Material material;
		private Tween currentTween;
		private Sequence ellipsisSequence;

		public UnityAction OnFadeToBlackFinished;
		public UnityAction OnFadeFromBlackFinished;

		private void Awake () {
			material = new Material (fadingShader);
			material.hideFlags = HideFlags.HideAndDontSave;
		}

		private void OnRenderImage (RenderTexture src, RenderTexture dest)
		{
			material.SetColor ("_Color", fadingColor);
			material.SetFloat ("_TexToColorLerp", fadingRatio);
			Graphics.Blit (src, dest, material);
		}

		public void CleanCurrentTween () {
			if (currentTween != null && currentTween.IsActive()) {
				currentTween.Kill ();
			}
			currentTween = null;
		}

		public void CleanEllipsisSequence () {
			if (ellipsisSequence != null && ellipsisSequence.IsActive()) {
				// Passing false kills the sequence without completing it, so its completion
				// callbacks do not run.
				ellipsisSequence.Kill (false);
			}
			ellipsisSequence = null;
		}

		/// <param name="_onComplete">Called when the transition from black is finished</param>
		public void FadeFromBlack (float _fadeDuration = 1f, UnityAction _onComplete = null, Ease _ease = Ease.InQuad, bool _force = false) {
			// When the ratio is already 0 and no force is given, no tween runs and only
			// _onComplete is called; OnFadeFromBlackFinished is not raised in that case.
			if (fadingRatio != 0.0f || _force) {
				CleanCurrentTween ();
				currentTween = Fade (1.0f, 0.0f, _fadeDuration, _onComplete, _ease);
			} else {
				if (_onComplete != null)
					_onComplete ();
			}
		}

		/// <param name="_onComplete">Called when the transition to black is finished</param>
		public void FadeToBlack (float _fadeDuration, UnityAction _onComplete = null, Ease _ease = Ease.OutQuad, bool _force = false) {
			// Same shortcut as FadeFromBlack, taken when the ratio is already exactly 1.
			if (fadingRatio != 1.0f || _force) {
				CleanCurrentTween ();
				currentTween = Fade (0.0f, 1.0f, _fadeDuration, _onComplete, _ease);
			} else {
				if (_onComplete != null)
					_onComplete ();
			}
		}

		public void Ellipsis (
			float _fadeToBlackDuration,
			float _waitDuration,
			float _fadeFromBlackDuration,
			UnityAction _onComplete = null,
			UnityAction _onFadeToFinished = null,
			Ease _easeForFadeToBlack = Ease.OutQuad,
			Ease _easeForFadeFromBlack = Ease.OutQuad
		) {
			CleanEllipsisSequence ();
			// Each inner Fade has its completion handler replaced by OnComplete(null), so the
			// events are raised only by this sequence's callbacks: OnFadeToBlackFinished after the
			// first fade and OnFadeFromBlackFinished at the very end.
			ellipsisSequence =
			DOTween
				.Sequence ()
				.Append (Fade (0.0f, 1.0f, _fadeToBlackDuration, null, _easeForFadeToBlack).OnComplete (null))
				.AppendCallback (() => {
					if (_onFadeToFinished != null) _onFadeToFinished ();
					if (OnFadeToBlackFinished != null) OnFadeToBlackFinished ();
				})
				.AppendInterval (_waitDuration)
				.Append (Fade (1.0f, 0.0f, _fadeFromBlackDuration, null, _easeForFadeFromBlack).OnComplete (null))
				.OnComplete (() => {
					if (_onComplete != null) _onComplete ();
					if (OnFadeFromBlackFinished != null) OnFadeFromBlackFinished ();
				})
			;
		}

		/// <param name="_onComplete">Called when the fade is finished</param>
		private Tween Fade (float _startingFadingRatio, float _targetFadingRatio, float _fadeDuration, UnityAction _onComplete, Ease _ease = Ease.OutQuad) {
			return DOTween
				.To (() => fadingRatio, x => fadingRatio = x, _targetFadingRatio, _fadeDuration)
				.SetEase (_ease)
				.OnStart (() => {
				// Sets the ratio to the requested start value when the tween starts, so the fade
				// does not depend on where the ratio was left.
				fadingRatio = _startingFadingRatio;
			}).OnComplete (() => {
				if (_onComplete != null) {
					_onComplete ();
				}

				// The exact comparisons with 1 and 0 choose which event to raise after
				// _onComplete, and each event fires only if something is subscribed.
				bool isFadingToBlack = _targetFadingRatio == 1.0f && OnFadeToBlackFinished != null;
				bool isFadingFromBlack = _targetFadingRatio == 0.0f && OnFadeFromBlackFinished != null;

				if (isFadingToBlack) {
					OnFadeToBlackFinished ();
				} else if (isFadingFromBlack) {
					OnFadeFromBlackFinished ();
				}
			});
		}

		/// <summary>
		/// Kills both the sequence and the single tween so that neither keeps writing fadingRatio
		/// after the object is destroyed.
		/// </summary>
		public void OnDestroy () {
			CleanEllipsisSequence ();
			CleanCurrentTween ();
		}
	}
}
