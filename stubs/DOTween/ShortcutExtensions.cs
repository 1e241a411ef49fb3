// Stand-in for DOTween's shortcuts on Unity's Transform, written from this project's calls.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>Tweens of a component's property, with the component as the tween's target.</summary>
	public static partial class ShortcutExtensions
	{
		// Transform

		public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Snap(DOTween.To(() => target.position, x => target.position = x, endValue, duration), snapping).Targeting(target);
		}

		public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Snap(DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration), snapping).Targeting(target);
		}

		/// <summary>
		/// This tweens a single float and writes it into x, keeping y and z as they are; DOTween's
		/// DOLocalMoveX returns a Vector3 tween held to the x axis.
		/// </summary>
		public static TweenerCore<float> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			TweenerCore<float> tween = DOTween.To(() => target.localPosition.x, x =>
			{
				Vector3 position = target.localPosition;
				position.x = snapping ? Mathf.Round(x) : x;
				target.localPosition = position;
			}, endValue, duration);
			return tween.Targeting(target);
		}

		public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).Targeting(target);
		}

		public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		/// <summary>
		/// As with DOLocalMoveX, this is a float tween on x alone, where DOTween returns a Vector3
		/// scale tween held to the x axis.
		/// </summary>
		public static TweenerCore<float> DOScaleX(this Transform target, float endValue, float duration)
		{
			return DOTween.To(() => target.localScale.x, x =>
			{
				Vector3 scale = target.localScale;
				scale.x = x;
				target.localScale = scale;
			}, endValue, duration).Targeting(target);
		}

		/// <summary>Rotates to the given euler angles (Fast: the shortest way), or adds them around the local axes.</summary>
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, endValue, duration, mode, false);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, endValue, duration, mode, true);
		}

		public static TweenerCore<Quaternion> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
		{
			return new TweenerCore<Quaternion>(() => target.rotation, x => target.rotation = x, endValue, duration,
				Quaternion.SlerpUnclamped, (a, b) => a * b).Targeting(target);
		}

		/// <summary>Shakes the local position around where it is and brings it back there at the end.</summary>
		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
			float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return Shake(target, duration, strength, vibrato, randomness, snapping, fadeOut);
		}

		// Helpers shared by the shortcut classes

		internal static T Targeting<T>(this T tween, object target) where T : Tween
		{
			tween.target = target;
			return tween;
		}

		internal static Color WithAlpha(Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}

		private static TweenerCore<Vector3> Snap(TweenerCore<Vector3> tween, bool snapping)
		{
			if (snapping)
			{
				tween.filter = v => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
			}
			return tween;
		}

		private static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
		{
			DOGetter<Quaternion> getter = local ? () => target.localRotation : () => target.rotation;
			DOSetter<Quaternion> setter = local ? x => target.localRotation = x : x => target.rotation = x;
			if (mode == RotateMode.LocalAxisAdd)
			{
				// The added angles are spread over the tween, so whole turns are kept.
				Vector3 added = endValue;
				Quaternion start = Quaternion.identity;
				TweenerCore<float> tween = DOTween.To(() => 0f,
					t => setter(start * Quaternion.Euler(added.x * t, added.y * t, added.z * t)), 1f, duration);
				tween.startHook = () => start = getter();
				return tween.Targeting(target);
			}
			return new TweenerCore<Quaternion>(getter, setter, Quaternion.Euler(endValue), duration,
				Quaternion.SlerpUnclamped, (a, b) => a * b).Targeting(target);
		}

		internal static Tweener Shake(Transform target, float duration, float strength, int vibrato, float randomness,
			bool snapping, bool fadeOut)
		{
			// A fixed series of offsets (vibrato per second, at most randomness degrees from the
			// previous direction), fading out when asked; the last point is the start position.
			int points = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
			Vector3[] offsets = new Vector3[points];
			// The seed depends only on the point count and vibrato, so equal arguments always give
			// the same series of offsets; DOTween draws its offsets from UnityEngine.Random, so
			// its shakes differ from one call to the next.
			System.Random random = new System.Random(points * 31 + vibrato);
			float angle = (float)(random.NextDouble() * 360.0);
			for (int i = 0; i < points - 1; i++)
			{
				float amount = fadeOut ? strength * (points - i) / points : strength;
				angle += (float)((random.NextDouble() * 2.0 - 1.0) * randomness) + 180f;
				float radians = angle * Mathf.Deg2Rad;
				float z = (float)((random.NextDouble() * 2.0 - 1.0) * amount * 0.25f);
				offsets[i] = new Vector3(Mathf.Cos(radians) * amount, Mathf.Sin(radians) * amount, z);
			}
			offsets[points - 1] = Vector3.zero;

			Vector3 origin = Vector3.zero;
			TweenerCore<float> tween = DOTween.To(() => 0f, t =>
			{
				float scaled = t * points;
				int index = Mathf.Min(points - 1, (int)scaled);
				float blend = scaled - index;
				Vector3 offset = Values.Lerp(index == 0 ? Vector3.zero : offsets[index - 1], offsets[index], blend);
				Vector3 position = Values.Add(origin, offset);
				if (snapping)
				{
					position = new Vector3(Mathf.Round(position.x), Mathf.Round(position.y), Mathf.Round(position.z));
				}
				target.localPosition = position;
			}, 1f, duration);
			tween.startHook = () => origin = target.localPosition;
			tween.ease = Ease.Linear;
			return tween.Targeting(target);
		}
	}
}
