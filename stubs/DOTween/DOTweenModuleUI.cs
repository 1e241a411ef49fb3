// Stand-in for DOTween's UI module (shortcuts on CanvasGroup and RectTransform), written from this project's calls.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>Tweens of the UI components' properties; the game also calls them as static methods.</summary>
	public static partial class DOTweenModuleUI
	{
		// CanvasGroup

		public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).Targeting(target);
		}

		// RectTransform

		public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return Snap(DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration), snapping)
				.Targeting(target);
		}

		/// <summary>
		/// Like DOAnchorPosY below, this tweens a single float for one axis and writes it back with
		/// the other axis as it stands; DOTween's versions return a Vector2 tween held to that
		/// axis.
		/// </summary>
		public static TweenerCore<float> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.To(() => target.anchoredPosition.x, x =>
			{
				Vector2 position = target.anchoredPosition;
				position.x = snapping ? Mathf.Round(x) : x;
				target.anchoredPosition = position;
			}, endValue, duration).Targeting(target);
		}

		public static TweenerCore<float> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.To(() => target.anchoredPosition.y, y =>
			{
				Vector2 position = target.anchoredPosition;
				position.y = snapping ? Mathf.Round(y) : y;
				target.anchoredPosition = position;
			}, endValue, duration).Targeting(target);
		}

		public static TweenerCore<Vector2> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return Snap(DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration), snapping)
				.Targeting(target);
		}

		private static TweenerCore<Vector2> Snap(TweenerCore<Vector2> tween, bool snapping)
		{
			if (snapping)
			{
				tween.filter = v => new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
			}
			return tween;
		}
	}
}
