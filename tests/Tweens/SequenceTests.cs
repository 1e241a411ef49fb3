/*
 * Checks tween-driven UI on objects built in code: TextColorGlower's looping glow,
 * ExpeditionGround.Hide, and UIGroupManager's fades. Components are added to inactive objects and
 * wired with Engine.SetSerialized before activation, so their startup sees the references. Two
 * tests set Time.timeScale to 0 and still see progress, which shows those tweens run on unscaled
 * time.
 */
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Tweens
{
	[Collection("Engine")]
	public class SequenceTests
	{
		[Fact]
		public void GlowSequenceLoopsOnUnscaledTimeUntilTheGlowerIsDisabled()
		{
			Engine.Reset();
			GameObject go = new GameObject("Glow");
			go.SetActive(false);
			TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
			text.color = Color.black;
			TextColorGlower glower = go.AddComponent<TextColorGlower>();
			Engine.SetSerialized(glower, "glowingText", text);
			Engine.SetSerialized(glower, "startColor", Color.black);
			Engine.SetSerialized(glower, "endColor", Color.white);
			Engine.SetSerialized(glower, "colorChangeDuration", 1f);
			go.SetActive(true);
			// With time scaled to 0, any change in color shows that the glow runs on unscaled
			// time.
			Time.timeScale = 0f;

			// With a 1 s change, the color is partway at 0.5 s, white at 1 s, black again at 2 s
			// and white at 3 s, so the glow loops back and forth.
			Engine.Run(2, 0.25f);
			Assert.InRange(text.color.r, 0.1f, 0.9f);
			Engine.Run(2, 0.25f);
			Assert.True(text.color == Color.white);
			Engine.Run(4, 0.25f);
			Assert.True(text.color == Color.black);
			Engine.Run(4, 0.25f);
			Assert.True(text.color == Color.white);

			// Disabling the object stops the loop, and the color stays white.
			go.SetActive(false);
			Engine.Run(2, 0.25f);
			Assert.True(text.color == Color.white);
		}

		[Fact]
		public void GroundHideRunsItsInsertedTweensTogetherAndCallsBackOnceAtTheEnd()
		{
			Engine.Reset();
			ExpeditionGround ground = BuildGround(out MeshRenderer renderer, out RectTransform destination);
			renderer.material.SetFloat("_Displacement", 1f);
			int firstCalls = 0;
			int calls = 0;

			ground.Hide(() => firstCalls++);
			Engine.Run(2, 0.25f);
			// This second Hide, 0.5 s into the first, takes over: only its callback ever runs.
			ground.Hide(() => calls++);
			// Hide turns the destination marker off at once.
			Assert.False(destination.gameObject.activeSelf);

			// 1.5 s after the second Hide the displacement has reached 0 while the scale is still
			// shrinking; by 2 s the scale is zero and the callback has run once.
			Engine.Run(6, 0.25f);
			Assert.Equal(0f, renderer.material.GetFloat("_Displacement"));
			Assert.InRange(renderer.transform.localScale.x, 0.01f, 0.99f);
			Assert.Equal(0, calls);

			Engine.Run(2, 0.25f);
			Assert.Equal(Vector3.zero, renderer.transform.localScale);
			Assert.Equal(1, calls);
			// Further frames add no more callbacks.
			Engine.Run(8, 0.25f);
			Assert.Equal(1, calls);
			Assert.Equal(0, firstCalls);
		}

		[Fact]
		public void GroupShowAndHideFadeOverTheirDurationAndSignalOnceAtTheEnd()
		{
			Engine.Reset();
			GameObject go = new GameObject("Group");
			go.SetActive(false);
			CanvasGroup canvasGroup = go.AddComponent<CanvasGroup>();
			UIGroupManager group = go.AddComponent<UIGroupManager>();
			Engine.SetSerialized(group, "fadeDuration", 0.5f);
			go.SetActive(true);
			// InstantHide starts the group hidden, so Show fades it in from there.
			group.InstantHide();
			int shown = 0;
			int hidden = 0;
			group.OnGroupShown += _ => shown++;
			group.OnGroupHidden += _ => hidden++;
			Time.timeScale = 0f;

			group.Show();
			Assert.True(go.activeSelf);
			// With a 0.5 s fade, alpha is partway at 0.25 s and reaches 1 at 0.5 s, when the shown
			// event fires once.
			Engine.Run(2, 0.125f);
			Assert.InRange(canvasGroup.alpha, 0.1f, 0.9f);
			Assert.Equal(0, shown);
			Engine.Run(2, 0.125f);
			Assert.Equal(1f, canvasGroup.alpha);
			Assert.Equal(UIGroupManagerState.shown, group.State);

			group.Hide();
			Engine.Run(2, 0.125f);
			Assert.InRange(canvasGroup.alpha, 0.1f, 0.9f);
			Assert.Equal(0, hidden);
			// The hide is partway after 0.25 s; by 0.75 s the alpha is 0, the object is inactive,
			// and each event has fired exactly once.
			Engine.Run(4, 0.125f);
			Assert.Equal(0f, canvasGroup.alpha);
			Assert.False(go.activeSelf);
			Assert.Equal(1, shown);
			Assert.Equal(1, hidden);
		}

		private static ExpeditionGround BuildGround(out MeshRenderer _renderer, out RectTransform _destination)
		{
			GameObject go = new GameObject("Ground");
			go.SetActive(false);
			ExpeditionGround ground = go.AddComponent<ExpeditionGround>();
			_renderer = new GameObject("GroundMesh").AddComponent<MeshRenderer>();
			_renderer.transform.SetParent(go.transform, false);
			// The material only has to hold the _Displacement value the test reads back.
			_renderer.material = new Material((Shader)null);
			RectTransform ui = new GameObject("GroundUI").AddComponent<RectTransform>();
			RectTransform movable = NewRect("Movable", ui);
			RectTransform marker = NewRect("Marker", movable);
			_destination = NewRect("Destination", movable);
			_destination.gameObject.AddComponent<Image>();
			Engine.SetSerialized(ground, "groundRenderer", _renderer);
			Engine.SetSerialized(ground, "movableGroundUI", movable);
			Engine.SetSerialized(ground, "itemToFollow", marker);
			Engine.SetSerialized(ground, "destItemToFollow", _destination);
			Engine.SetSerialized(ground, "anchorPositionInit", NewRect("Init", movable));
			Engine.SetSerialized(ground, "anchorPositionFinal", NewRect("Final", movable));
			go.SetActive(true);
			return ground;
		}

		private static RectTransform NewRect(string _name, Transform _parent)
		{
			RectTransform rect = new GameObject(_name).AddComponent<RectTransform>();
			rect.SetParent(_parent, false);
			return rect;
		}
	}
}
