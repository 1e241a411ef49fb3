/*
 * Tests that the main menu's intro button loads the opening cutscene scene, that its dialog shows
 * every entry's text through the narrator view in order, and that the scene unloads afterwards.
 * BuildIntroScene is registered as the builder for the cutscene scene. When the scene loads, the
 * builder puts together the controller hierarchy and stores the dialog controller and narrator
 * text in static fields. The test then reads those fields and removes the builder in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Cutscenes;
using CryingSuns.Dialogs;
using CryingSuns.Tests.NewGame;
using CryingSuns.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CryingSuns.Tests.Content
{
	[Collection("Engine")]
	public class IntroCutsceneTests : IDisposable
	{
		public void Dispose() => Scenes.Leave();

		/// <summary>
		/// Dialog the controller is made to play, and whose entries the recorded lines are compared
		/// against.
		/// </summary>
		private const string INTRO_DIALOG_ID = "introduction_localizer";

		// The opening cutscene's scene as Unity holds it: its controller, the dialog controller naming the scene's dialog,
		// and the narrator's view.
		private static DialogController s_dialogController;
		private static TextMeshProUGUI s_narratorText;

		private static void BuildIntroScene(Scene _scene)
		{
			GameObject root = new GameObject("Cutscene");
			// The root stays inactive until every serialized field is set, so the components do
			// not wake up with empty fields.
			root.SetActive(false);
			root.AddComponent<CutsceneController>();
			Engine.SetSerialized(root.GetComponent<CutsceneController>(), "isInGame", false);

			GameObject dialogs = new GameObject("Dialogs");
			dialogs.transform.SetParent(root.transform, false);
			GameObject narrator = new GameObject("Narrator");
			narrator.transform.SetParent(dialogs.transform, false);
			DialogView view = narrator.AddComponent<DialogView>();
			Engine.SetSerialized(view, "key", DialogController.DEFAULT_SPEAKER_KEY);
			GameObject text = new GameObject("Text");
			text.transform.SetParent(narrator.transform, false);
			s_narratorText = text.AddComponent<TextMeshProUGUI>();

			s_dialogController = dialogs.AddComponent<DialogController>();
			Engine.SetSerialized(s_dialogController, "overridingDialogId", INTRO_DIALOG_ID);
			// An empty view list leaves the default narrator view as the only view.
			Engine.SetSerialized(s_dialogController, "views", new List<DialogView>());
			Engine.SetSerialized(s_dialogController, "defaultView", view);
			root.SetActive(true);
		}

		[Fact]
		public void TheMenusIntroButtonPlaysTheOpeningCutscenesDialogToItsEndThenLeaves()
		{
			// The menu offers the opening again to a player who has started a game.
			Scenes.StartNewRun();
			Scenes.Restart();
			Scenes.ShowMenu();
			// Loading the cutscene scene now runs BuildIntroScene; the finally block removes it so
			// later tests do not see it.
			Engine.SceneBuilders[SceneName.CS001_Gehenna_TheAwakening.ToString()] = BuildIntroScene;
			try
			{
				Scenes.Events.Click(Scenes.Find<GenericButton>(Scenes.Menu, "IntroButton").gameObject);
				Engine.Run(120);
				Assert.True(SceneManager.GetSceneByName(SceneName.CS001_Gehenna_TheAwakening.ToString()).isLoaded);

				// The scene's animation starts the dialog.
				UnityEngine.Object.FindObjectOfType<CutsceneController>().StartDialogFromAnimationEvent();
				Assert.Equal(INTRO_DIALOG_ID, s_dialogController.CurrentDialogId);
				List<string> lines = new List<string>();
				// Each pass runs frames to show the current entry, records the narrator text, then
				// continues; ten passes bound the loop.
				for (int i = 0; i < 10 && !s_dialogController.DialogIsComplete; i++)
				{
					Engine.Run(240);
					lines.Add(s_narratorText.text);
					s_dialogController.Continue();
				}

				Assert.True(s_dialogController.DialogIsComplete);
				// The recorded lines must equal each entry's raw text in order, so every entry is
				// shown exactly once.
				Assert.Equal(DialogDatabase.GetRealDialog(INTRO_DIALOG_ID).Entries.Select(_entry => _entry.RawText), lines);
				Engine.Run(120);
				// After the dialog completes, the cutscene scene unloads on its own.
				Assert.False(SceneManager.GetSceneByName(SceneName.CS001_Gehenna_TheAwakening.ToString()).isLoaded);
			}
			finally
			{
				Engine.SceneBuilders.Remove(SceneName.CS001_Gehenna_TheAwakening.ToString());
			}
		}
	}
}
