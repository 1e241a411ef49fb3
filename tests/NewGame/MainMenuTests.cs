/*
 * Exercises the main menu as a player does through Scenes. On a fresh save, Continue is greyed
 * out. New game leads through run customization, where Start only works once two officers are
 * chosen, to the command center with a generated first sector. New game over a saved run first
 * asks for confirmation: dismissing keeps the menu, the same run and its file, while confirming
 * opens the customization with a new run.
 */
using System;
using CryingSuns.Customization;
using CryingSuns.Tools.Internationalization;
using CryingSuns.Tutorial;
using CryingSuns.UI;
using CryingSuns.UITools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.NewGame
{
	[Collection("Engine")]
	public class MainMenuTests : IDisposable
	{
		public void Dispose() => Scenes.Leave();

		[Fact]
		public void TheMenuLoadsTheSaveAndGreysOutContinueWithoutARun()
		{
			Scenes.StartAtMenu();

			Assert.NotNull(GameState.CurrentSaveState);
			Assert.False(GameState.HasCurrentRunState);
			Assert.False(Scenes.Find<GenericButton>(Scenes.Menu, "ContinueButton").interactable);
		}

		// A player with a special officer unlocked (as a run's outcome unlocks one, RunState.ApplyOutcome) is shown its tutorial
		// on the officers' page.
		[Fact]
		public void ANewGameGoesThroughTheRunCustomizationToTheCommandCenterWithAGeneratedSector()
		{
			PlayMakerFSM root = Scenes.StartAtMenu();
			// Unlocking the special officer and giving it its growth entry is what makes the
			// officers' page start its tutorial.
			GameState.CurrentSaveState.UnlocksModel.AddUnlocked("officer-empire-ace-pilot", DateTime.UtcNow);
			GameState.CurrentSaveState.AddSpecialOfficerGrowthIfNeeded("officer-empire-ace-pilot");
			Scenes.ShowMenu();
			Assert.True(Scenes.Events.Click(Scenes.Find<GenericButton>(Scenes.Menu, "NewGameButton").gameObject));
			Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "RunCustomization" && Scenes.Customization != null));
			RunCustomizationController customization = Scenes.Customization;
			Engine.Run(120);

			// The scrapper's button is clicked, yet the next assert shows the ship stays
			// player-empire.
			Scenes.Events.Click(Scenes.Find<BattleshipButtonUI>(customization, "player-scrapper").gameObject);
			Assert.Equal("player-empire", GameState.PlayerState.Battleship.BattleShipId);
			// Button is the choose-officers button built under ChooseOfficers, which opens the
			// officers' page.
			Scenes.Events.Click(Scenes.Find<GenericButton>(customization, "Button").gameObject);
			Engine.Run(120);
			TutorialController tutorial = customization.GetComponentInChildren<TutorialController>();
			// The panel's Text must match the first page of the special officer tutorial in the
			// current language.
			Assert.True(Scenes.RunUntil(() => Scenes.Find<TMP_Text>(tutorial, "Text").text == i18n.t("cs.tutorial.special_officer_custo.0")));
			Assert.True(Scenes.ClickTutorialsThrough());
			Assert.True(TutorialController.HasSeenTutorial(TutorialKey.special_officer_custo));
			Scenes.Events.Click(Scenes.Find<OfficerSelectionButton>(customization, "Officer1").gameObject);
			GenericButton start = Scenes.Find<GenericButton>(customization, "StartButton");
			// With one officer chosen, Start is not interactable, and clicking it anyway leaves
			// the root in RunCustomization.
			Assert.False(start.interactable);
			Scenes.Events.Click(start.gameObject);
			Engine.Run(60);
			Assert.Equal("RunCustomization", root.ActiveStateName);
			Scenes.Events.Click(Scenes.Find<OfficerSelectionButton>(customization, "Officer2").gameObject);
			Assert.True(start.interactable);
			Scenes.Events.Click(Scenes.Find<Toggle>(customization, "Hard").gameObject);
			Scenes.Events.Click(start.gameObject);
			Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "CommandCenter"));

			Assert.True(GameState.HasGraphGenerated);
			// The generated first sector holds a system tagged story-premises.
			Assert.Contains(GameState.CurrentRunState.CurrentSectorNavigationModel.Graph, _system => _system.systemAmbiance.HasTag("story-premises"));
			Assert.Equal("player-empire", GameState.PlayerState.Battleship.BattleShipId);
			Assert.Equal(2, GameState.PlayerState.Battleship.Officers.Count);
			Assert.Equal(Difficulty.Hard, GameState.CurrentRunState.RunDifficulty);
		}

		[Fact]
		public void ANewGameOverASavedRunAsksFirstCancelKeepsTheRunAndConfirmStartsANewOne()
		{
			Scenes.StartNewRun();
			// The restart loads the saved run, so the menu offers it to continue.
			PlayMakerFSM root = Scenes.Restart();
			RunState saved = GameState.CurrentRunState;
			Scenes.ShowMenu();
			GameObject newGame = Scenes.Find<GenericButton>(Scenes.Menu, "NewGameButton").gameObject;

			Scenes.Events.Click(newGame);
			// Answer returns false if the confirm panel never showed, which fails the test here.
			Assert.True(Scenes.Answer(false));
			Engine.Run(60);
			Assert.Equal("Menu", root.ActiveStateName);
			Assert.Same(saved, GameState.CurrentRunState);
			Assert.True(GameState.RunStateFileExists);

			Scenes.Events.Click(newGame);
			Assert.True(Scenes.Answer(true));
			Assert.True(Scenes.RunUntil(() => root.ActiveStateName == "RunCustomization" && Scenes.Customization != null));
			// Confirming replaces the saved run with a new one before customization.
			Assert.NotSame(saved, GameState.CurrentRunState);
		}
	}
}
