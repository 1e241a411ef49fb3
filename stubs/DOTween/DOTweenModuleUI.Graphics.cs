// Stand-in for DOTween's UI module (shortcuts on Graphic and Image), written from this project's calls.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static partial class DOTweenModuleUI
	{
		// Graphic (Image, RawImage, Text...)

		public static TweenerCore<Color> DOColor(this Graphic target, Color endValue, float duration)
		{
			return DOTween.To(() => target.color, x => target.color = x, endValue, duration).Targeting(target);
		}

		public static TweenerCore<Color> DOFade(this Graphic target, float endValue, float duration)
		{
			return DOTween.To(() => target.color, x => target.color = x, ShortcutExtensions.WithAlpha(target.color, endValue), duration)
				.SetOptions(true).Targeting(target);
		}

		// Image

		public static TweenerCore<float> DOFillAmount(this Image target, float endValue, float duration)
		{
			return DOTween.To(() => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration).Targeting(target);
		}
	}
}
