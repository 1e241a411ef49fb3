/*
 * Checks three parts of the fight screen's flow in the test engine. First, a controller's event
 * reaches the PlayMaker state machine on its parent scene object. Second, a composite displayable
 * handle reports the combined state of its members. Third, a blinking graphic cycles between two
 * colours and returns to the first when stopped. Each test calls Engine.Reset first, so objects
 * from earlier tests do not carry over.
 */
using CryingSuns.Fight;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Flow
{
	[Collection("Engine")]
	public class FlowTests
	{
		[Fact]
		public void AControllerSendsItsEventToTheStateMachineHoldingItsScene()
		{
			Engine.Reset();
			GameObject fightScene = new GameObject("Fight");
			PlayMakerFSM fsm = fightScene.AddComponent<PlayMakerFSM>();
			fsm.LoadGraph("FightController");
			GameObject controllerObject = new GameObject("FightController");
			controllerObject.SetActive(false);
			controllerObject.transform.SetParent(fightScene.transform, false);
			FightController controller = controllerObject.AddComponent<FightController>();
			Engine.Step();
			Assert.Equal("Init", fsm.ActiveStateName);

			controller.StartShowing();
			Engine.Step();

			// Either state passes; the test only requires that StartShowing moved the machine out
			// of Init within one step.
			Assert.Contains(fsm.ActiveStateName, new[] { "FightSetup", "Showing" });
		}

		[Fact]
		public void TheFightIsShownOnceTheBattlefieldAndTheGridAreShownAndHiddenOnceBothAreHidden()
		{
			Engine.Reset();
			HexGridUI grid = new GameObject("HexGridUI").AddComponent<HexGridUI>();
			DisplayableHandle battlefield = new DisplayableHandle();
			DisplayableHandleMany fight = new DisplayableHandleMany();
			fight.AddHandle(battlefield);
			fight.AddHandle(grid.displayableHandle);

			battlefield.StartShowing();
			grid.StartShowing();
			Assert.Equal(DisplayableState.showing, fight.State);
			battlefield.EndShowing();
			// Only the battlefield's EndShowing is called, yet the group reads shown, so by this
			// point the grid's handle already counts as shown.
			Assert.Equal(DisplayableState.shown, fight.State);

			grid.StartHiding();
			// Hiding the grid deactivates its GameObject at once. The group stays in hidding until
			// the battlefield's handle has gone through StartHidding and EndHidding too.
			Assert.False(grid.gameObject.activeSelf);
			Assert.Equal(DisplayableState.hidding, fight.State);
			battlefield.StartHidding();
			battlefield.EndHidding();
			Assert.Equal(DisplayableState.hidden, fight.State);
		}

		[Fact]
		public void ABlinkingGraphicAlternatesBetweenItsColoursUntilStoppedThenTakesTheFirstBack()
		{
			Engine.Reset();
			new GameObject("Main Camera").AddComponent<Camera>();
			GameObject warning = new GameObject("Warning");
			warning.SetActive(false);
			Image image = warning.AddComponent<Image>();
			UIGraphicColorBlink blink = warning.AddComponent<UIGraphicColorBlink>();
			// The fields are written while the object is inactive, so they are in place before the
			// component first runs. blinkOnAwake set to false keeps it still until StartBlinking.
			Engine.SetSerialized(blink, "startColor", Color.red);
			Engine.SetSerialized(blink, "endColor", Color.blue);
			Engine.SetSerialized(blink, "blinkOnAwake", false);
			warning.SetActive(true);
			Engine.Step(0.05f);

			blink.StartBlinking();
			Engine.Run(10, 0.05f);
			// Ten steps of 0.05 add up to 0.5, which the message calls half a blink; the colour
			// must then be at blue, the end away from red. Ten more steps bring it back to red.
			Assert.True(image.color.b > 0.95f && image.color.r < 0.05f, "half a blink in: " + image.color);
			Engine.Run(10, 0.05f);
			Assert.True(image.color.r > 0.95f && image.color.b < 0.05f, "a blink in: " + image.color);
			Engine.Run(8, 0.05f);

			blink.StopBlinking();
			Engine.Run(4, 0.05f);
			// Four steps after StopBlinking, the colour must equal startColor exactly, not just
			// come near red.
			Assert.Equal(Color.red, image.color);
		}
	}
}
