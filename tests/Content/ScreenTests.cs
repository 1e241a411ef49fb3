/*
 * Drives the command center's shop and dialog screens with simulated clicks on a freshly started
 * run, and checks the player's scrap, fuel and commandos and the controls' state after each step.
 * Each test starts its own run with Scenes.StartNewRun, moves the player where needed, then builds
 * the scene with CommandCenterScene.Build. Dispose destroys that scene's root and leaves the
 * scenes, so the next test in the "Engine" collection starts clean.
 */
using System;
using System.Linq;
using CryingSuns.Dialogs;
using CryingSuns.Exploration;
using CryingSuns.Navigation;
using CryingSuns.Outcomes;
using CryingSuns.PlayerStatus;
using CryingSuns.Tests.NewGame;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Content
{
	// The content's screens as a player uses them, in the command center's scene, on a run started from the main menu.
	[Collection("Engine")]
	public class ScreenTests : IDisposable
	{
		/// <summary>
		/// Set only once a test has built the scene; it stays null if the test fails before
		/// CommandCenterScene.Build.
		/// </summary>
		private CommandCenterScene scene;

		// The command center's scene goes with the run.
		public void Dispose()
		{
			// The null check lets Dispose still reach Scenes.Leave when no scene was built.
			if (scene != null)
			{
				UnityEngine.Object.DestroyImmediate(scene.Root);
			}
			Scenes.Leave();
		}

		[Fact]
		public void TheShopsScreenSellsAtItsConfiguredPriceAndItsButtonRefusesWithoutEnoughScrap()
		{
			Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			// First throws if no system in the sector holds a shop, which fails the test rather
			// than skipping it.
			NavigationSystem system = GameState.CurrentRunState.CurrentSectorNavigationModel.Graph
				.First(_system => _system.PointsOfInterest.Any(_poi => _poi.hasShop));
			player.ChangeCurrentSystem(system);
			POI poi = system.PointsOfInterest.First(_poi => _poi.hasShop);
			player.ChangeCurrentPOI(poi);
			scene = CommandCenterScene.Build();

			// The shop's screen is filled from the point's shop before any of its items or its
			// preview title are read.
			scene.Shop.Init(poi.Shop, null);
			string title = Scenes.Find<TextMeshProUGUI>(scene.ShopPreview, "Title").text;
			Assert.Equal(i18n.t("cs.navigation.poi.trader.type." + poi.Shop.Type), title);
			// The title must be the localized text, with no raw "MT:" text left in it.
			Assert.DoesNotContain("MT:", title);
			ShopItemUI fuel = scene.Shop.GetComponentsInChildren<ShopItemUI>().First(_item => _item.ShopItem.type == ShopItemType.Fuel);
			int price = GameConfig.Configuration.ShopConfiguration.FuelCost;
			Assert.Equal(price.ToString(), Scenes.Find<TextMeshProUGUI>(fuel, "Price").text);
			// With a fuel price of 10, scrap is set to 15; one purchase leaves 5, which is below
			// the price.
			player.SetScrap(price + price / 2);
			int fuelBefore = player.Fuel;
			Button button = fuel.GetComponent<Button>();
			Assert.True(button.interactable);

			Scenes.Events.Click(fuel.gameObject);
			Assert.Equal(price / 2, player.Scrap);
			Assert.Equal(fuelBefore + 1, player.Fuel);
			// The scrap left (price / 2) no longer covers the price, so the button turns
			// non-interactable right after the sale.
			Assert.False(button.interactable);

			// The second click on the disabled button must change neither scrap nor fuel.
			Scenes.Events.Click(fuel.gameObject);
			Assert.Equal(price / 2, player.Scrap);
			Assert.Equal(fuelBefore + 1, player.Fuel);
		}

		[Fact]
		public void ADialogsChoicesAreShownTheRefusedOneUnavailableAndThePickedOnesOutcomeIsAppliedFromItsScreen()
		{
			Scenes.StartNewRun();
			PlayerState player = GameState.PlayerState;
			// Resources are recorded before the dialog so its outcome can be measured against
			// them.
			int scrap = player.Scrap, fuel = player.Fuel, commandos = player.Commandos;
			scene = CommandCenterScene.Build();
			scene.ShowDialogOutcomes();
			DialogChoiceController dialog = scene.Dialog;
			// The dialog draws from the current point's randomizer, which ties its draws to the
			// run.
			dialog.OverwriteRandomizer(player.CurrentPOI.Randomizer);

			dialog.StartWithEventId("derelict-freighter_event");
			// The engine runs 240 steps so the event's first entry and its choice views are built
			// before they are counted.
			Engine.Run(240);
			DialogChoiceView[] choices = scene.Choices.GetComponentsInChildren<DialogChoiceView>();
			Assert.Equal(dialog.CurrentEntry.ChoiceEntries.Count, choices.Length);
			Assert.Equal(dialog.CurrentEntry.RawText, scene.DialogText.text);
			Assert.Equal(choices[0].ReferenceEntry.FormattedText, Scenes.Find<TextMeshProUGUI>(choices[0], "Text").text);
			// The choice whose condition the run does not meet is shown as such, and cannot be picked.
			Assert.Equal("[" + i18n.t("cs.dialog.conditionnotok") + "]", Scenes.Find<TextMeshProUGUI>(choices[1], "Text").text);
			Assert.False(choices[1].GetComponent<CanvasGroup>().interactable);
			Assert.False(Scenes.Events.Click(choices[1].gameObject));
			Assert.True(dialog.CurrentDialog.CurrentEntryHasChoices);

			Assert.True(Scenes.Events.Click(choices[0].gameObject));
			// Its answer is shown; the player's click goes on (DialogClickListener), to the outcome.
			Assert.True(Scenes.RunUntil(() => dialog.WaitingForUser));
			dialog.Continue();
			Assert.True(Scenes.RunUntil(() => scene.Outcome.State == UIGroupManagerState.shown));
			// Scrap is unchanged while the outcome screen is shown: the outcome is only listed at
			// this point, not applied.
			Assert.Equal(scrap, player.Scrap);
			Assert.Equal(3, scene.Outcome.GetComponentsInChildren<OutcomeItemUI>().Length);

			Scenes.Events.Click(scene.OutcomeContinue.gameObject);
			Assert.True(Scenes.RunUntil(() => scene.Outcome.State == UIGroupManagerState.hidden));
			// Under the hidden outcome screen, the system view shown again resumes the event's dialog, which waits for it
			// (SystemViewController.StartOrResumeEventDialog).
			Assert.True(dialog.WaitingForDeferred);
			dialog.Continue(true);
			Assert.True(Scenes.RunUntil(() => dialog.DialogIsComplete));
			// Only after the dialog completes have all three resources grown past their recorded
			// values.
			Assert.True(player.Scrap > scrap);
			Assert.True(player.Fuel > fuel);
			Assert.True(player.Commandos > commandos);
		}
	}
}
