/*
 * Builds a loading screen from a CanvasGroup and a UIGroupManager wired into a LoadingController,
 * then checks HideLoading. A quarter second in, the alpha is partway and the callback has not run.
 * By half a second the screen is transparent and inactive and isLoading is false, and after
 * further frames the callback has run exactly once.
 */
using CryingSuns.UITools;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Tweens
{
	[Collection("Engine")]
	public class LoadingTests
	{
		[Fact]
		public void HideLoadingFadesTheLoadingScreenOutThenCallsBackOnce()
		{
			Engine.Reset();
			GameObject screen = new GameObject("LoadingScreen");
			CanvasGroup canvasGroup = screen.AddComponent<CanvasGroup>();
			UIGroupManager group = screen.AddComponent<UIGroupManager>();
			GameObject go = new GameObject("Loading");
			go.SetActive(false);
			LoadingController loading = go.AddComponent<LoadingController>();
			Engine.SetSerialized(loading, "loadingGroupManager", group);
			go.SetActive(true);
			loading.isLoading = true;
			int calls = 0;

			loading.HideLoading(() => calls++);
			Engine.Run(1, 0.25f);
			Assert.InRange(canvasGroup.alpha, 0.01f, 0.99f);
			Assert.Equal(0, calls);
			Assert.True(screen.activeSelf);

			Engine.Run(1, 0.25f);
			Assert.Equal(0f, canvasGroup.alpha);
			Assert.False(screen.activeSelf);
			Assert.False(loading.isLoading);
			Engine.Run(4, 0.25f);
			Assert.Equal(1, calls);
		}
	}
}
