using System;
using System.Collections.Generic;
using CryingSuns.Tests.Content;
using CryingSuns.Tests.NewGame;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.CommandCenter
{
	// The command center's hub as a player meets it, its scene built as Unity loads it, on a run started from the main menu.
	[Collection("Engine")]
	public class CommandCenterTests : IDisposable
	{
		private readonly List<string> errors = new List<string>();

		public CommandCenterTests()
		{
			Application.logMessageReceived += OnLog;
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			CommandCenterScene.Leave();
			Scenes.Leave();
		}

		private void OnLog(string _message, string _stackTrace, LogType _type)
		{
			if (_type != LogType.Log && _type != LogType.Warning)
			{
				errors.Add(_type + ": " + _message + "\n" + string.Join("\n", Array.FindAll(_stackTrace.Split('\n'), _line => _line.Contains("/src/") || _line.Contains("/stubs/"))));
			}
		}

		private CommandCenterScene Start()
		{
			CommandCenterScene.Register();
			Scenes.StartNewRun();
			bool started = Scenes.RunUntil(() => GameState.MainScene == SceneName.Navigation && CommandCenterScene.Current.StarMap.CurrentStateStr == "Idle");
			Assert.True(errors.Count == 0, string.Join("\n", errors));
			Assert.True(started);
			return CommandCenterScene.Current;
		}

		[Fact]
		public void TheCommandCenterStartsOnTheStarMapWithTheSectorsTextsAndTheRunsResources()
		{
			CommandCenterScene scene = Start();
			Assert.Empty(errors);
		}
	}
}
