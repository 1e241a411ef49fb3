using System;
using System.Linq;
using CryingSuns.Navigation;
using CryingSuns.PlayerStatus;
using CryingSuns.Rendering;
using CryingSuns.Space;
using CryingSuns.Tests.NewGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CryingSuns.Tests.Content
{
	// Chapter 1's story on a Hard run started from the main menu, in the command center's scene. The command center and the
	// system view are not started here (their start is another job's): the test does their few calls that the story rests on,
	// each named where it is made.
	[Collection("Engine")]
	public class StoryTests : IDisposable
	{
		private CommandCenterScene scene;

		public void Dispose()
		{
			if (scene != null)
			{
				UnityEngine.Object.DestroyImmediate(scene.Root);
			}
			Scenes.Leave();
		}

		// The story's dialog started as the command center and the system view start it, played as the player clicks it through,
		// until the story counts its event ended.
		private void PlayStoryEvent(StoryProgression _story, string _eventId)
		{
			Assert.True(_story.TryStartingStoryDialog(scene.Dialog));
			Assert.True(Scenes.RunUntil(() =>
			{
				if (scene.Dialog.WaitingForUser)
				{
					scene.Dialog.Continue();
				}
				return _story.EndedEventIds.Contains(_eventId);
			}, 3000));
		}

		// The player goes to a system next to the sector's entrance, and to one of its points of interest.
		private static POI VisitAPoint()
		{
			PlayerState player = GameState.PlayerState;
			NavigationSystem system = player.CurrentSystem.ConnectedSystems.First(_system => _system.Type == SystemType.Normal);
			player.ChangeCurrentSystem(system);
			POI poi = system.PointsOfInterest.Last();
			player.ChangeCurrentPOI(poi);
			return poi;
		}

		// The parts of the command center's scene that its breaking shows (CommandCenterView.BrokeCommandCenter): the broken
		// command center's overlay, the officers it hides and the lights it turns to the failure's.
		private void BuildBrokenParts()
		{
			GameObject broken = Scenes.Ui<RectTransform>("BrokenCommandCenter", scene.Root.transform).gameObject;
			broken.SetActive(false);
			Engine.SetSerialized(scene.View, "brokenCC", broken);
			Engine.SetSerialized(scene.View, "allCharacterController", scene.Root.GetComponentInChildren<AllCharactersController>(true));
			CommandCenterLightsController lights = scene.Root.GetComponentInChildren<CommandCenterLightsController>(true);
			foreach (string light in new[] { "centralPodLight", "interiorLightForWall", "interiorLight", "wallInDiffuseLight" })
			{
				Engine.SetSerialized(lights, light, Scenes.Ui<FakeLight>(light, lights.transform));
			}
			Engine.SetSerialized(lights, "otherPodLights", new[] { Scenes.Ui<FakeLight>("PodLight", lights.transform) });
			Engine.SetSerialized(lights, "glassBottomBorders", new[] { Scenes.Ui<SpriteRenderer>("GlassBorder", lights.transform) });
			Engine.SetSerialized(lights, "systemFailure", Scenes.Ui<CanvasGroup>("SystemFailure", lights.transform));
			Engine.SetSerialized(lights, "uiImage", Scenes.Ui<RawImage>("Screens", lights.transform));
		}

		[Fact]
		public void TheStorysEventIsMetInItsSectorAndItsEndingBreaksTheCommandCenterAndGivesTheRunsTheHardRunsAndTheEndingsAchievements()
		{
			Scenes.StartNewRun(Difficulty.Hard);
			scene = CommandCenterScene.Build();
			StoryProgression story = GameState.CurrentSaveState.StoryProgression;
			AchievementsModel achievements = GameState.CurrentSaveState.AchievementsModel;
			BuildBrokenParts();
			// CommandCenterController.InitDialogController: the command center hears its dialogs start, and starts the story's
			// dialog of the run's first system, the premise.
			scene.Dialog.OnDialogStartedOrResumed += scene.Controller.OnDialogStartedOrResumedCb;
			Assert.True(story.IsInStoryPremises);
			PlayStoryEvent(story, "awakening-orders_event");
			Assert.False(story.IsInStoryPremises);

			// CommandCenterController.SetSystemViewMode: the points of interest are visited from the system view, where the story
			// places its event on the first one visited in its sector, once its premise is ended.
			GameState.SetCurrentScene(SceneName.Exploration);
			Assert.NotEqual("distress-call_event", VisitAPoint().EventId);
			// SystemViewFsmListener: the sector's exit leads to the next sector.
			GameState.CurrentRunState.NextSector();
			Assert.Equal("distress-call_event", VisitAPoint().EventId);

			// SystemViewController.StartOrResumeEventDialog: the point's story dialog, then the chapter's ending that it leads to.
			PlayStoryEvent(story, "distress-call_event");
			Assert.True(Scenes.Find<RectTransform>(scene.Root.transform, "BrokenCommandCenter").gameObject.activeSelf);
			Assert.False(scene.Root.GetComponentInChildren<AllCharactersController>(true).gameObject.activeSelf);
			Assert.True(achievements.IsAchievementUnlocked(GameState.PlayerState.Battleship.BattleshipDef.AchievementRunId));
			Assert.True(achievements.IsAchievementUnlocked("achievement_hard_run"));
			Assert.True(achievements.IsAchievementUnlocked("achievement_story_ending_earth"));
		}
	}
}
