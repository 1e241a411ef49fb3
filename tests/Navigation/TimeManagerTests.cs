/*
 * Checks that the user speed-up factor reaches every expedition tween registered with TimeManager,
 * whether it was registered before or after the factor changed, and that cleaning the expedition's
 * tweens takes them out of its reach. Both tweens move 10 units in 1 s linearly, so a position
 * reads as tween time times 10.
 */
using DG.Tweening;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Navigation
{
	[Collection("Engine")]
	public class TimeManagerTests
	{
		[Fact]
		public void ThePlayersSpeedUpDrivesTheExpeditionsTweensUntilTheyAreCleaned()
		{
			Engine.Reset();
			TimeManager time = TimeManager.Instance;
			// Clearing earlier expedition tweens and setting the factor back to 1 starts the test
			// from a known state.
			time.CleanUserSpeedUpTweens(TimeManager.TweenOrigin.expedition);
			time.SetUserSpeedupTimeFactor(1f);
			Transform walker = new GameObject("walker").transform;
			Transform scanner = new GameObject("scanner").transform;

			time.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, walker.DOLocalMoveX(10f, 1f).SetEase(Ease.Linear));
			time.SetUserSpeedupTimeFactor(2f);
			time.RegisterUserSpeedUpTween(TimeManager.TweenOrigin.expedition, scanner.DOLocalMoveX(10f, 1f).SetEase(Ease.Linear));
			// 6 frames of 0.05 s are 0.3 s, doubled to 0.6 s of tween time, so both sit at 6; a
			// walker still at factor 1 would sit at 3.
			Engine.Run(6, 0.05f);

			Assert.Equal(6f, walker.localPosition.x, 3);
			Assert.Equal(6f, scanner.localPosition.x, 3);

			time.CleanUserSpeedUpTweens(TimeManager.TweenOrigin.expedition);
			time.SetUserSpeedupTimeFactor(1f);
			Engine.Run(2, 0.05f);

			// 2 more frames of 0.05 s at factor 2 add 0.2 s, taking 6 to 8: the cleaned tween
			// keeps the factor it had, where the new factor of 1 would give 7.
			Assert.Equal(8f, walker.localPosition.x, 3);
		}
	}
}
