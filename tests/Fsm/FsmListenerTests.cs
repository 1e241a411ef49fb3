using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Fsm
{
	[Collection("Engine")]
	public class FsmListenerTests
	{
		private const string DoorGraph = @"{
			""startState"": ""Closed"",
			""states"": [
				{ ""name"": ""Closed"", ""transitions"": { ""open"": ""Opening"" } },
				{ ""name"": ""Opening"", ""transitions"": { ""FINISHED"": ""Opened"" } },
				{ ""name"": ""Opened"", ""transitions"": { ""close"": ""Closing"" } },
				{ ""name"": ""Closing"", ""transitions"": { ""open"": ""Opening"" } }
			],
			""globalTransitions"": { ""jam"": ""Closed"" }
		}";

		private class DoorListener : FsmListenerBehaviour
		{
			public readonly List<string> calls = new List<string>();

			[FsmListenerMethod("Closed", FsmListenerPhase.OnExited)]
			private void LeftClosed(FsmListenerPhase _phase, string _state, string _fromState)
			{
				calls.Add(_phase + " " + _state);
			}

			[FsmListenerMethod("Open.*", FsmListenerPhase.OnEntered, usesRegex = true)]
			private void EnteredOpen(FsmListenerPhase _phase, string _state, string _fromState)
			{
				calls.Add(_phase + " " + _state + " from " + _fromState);
			}

			[FsmListenerMethod("Closing", FsmListenerPhase.OnEntered)]
			private void EnteredClosingLate(FsmListenerPhase _phase, string _state, string _fromState)
			{
				calls.Add("late " + _state);
			}

			[FsmListenerMethod("Closing", FsmListenerPhase.OnEntered | FsmListenerPhase.OnUpdate, priority = 1)]
			private void InClosing(FsmListenerPhase _phase, string _state, string _fromState)
			{
				calls.Add(_phase + " " + _state);
			}
		}

		[Fact]
		public void MusicManagerPlaysWhenItsGraphFromTheGameDataEntersMainMusic()
		{
			Engine.Reset();
			GameObject go = new GameObject("Music");
			go.SetActive(false);
			AudioSource audio = go.AddComponent<AudioSource>();
			go.AddComponent<PlayMakerFSM>();
			MusicManagerBehaviour music = go.AddComponent<MusicManagerBehaviour>();
			go.SetActive(true);
			Assert.False(audio.isPlaying);

			Engine.Step();

			Assert.Equal(MagicPlaymakerNames.MainMusic, music.CurrentStateStr);
			Assert.True(audio.isPlaying);
		}

		[Fact]
		public void ListenerMethodsAreCalledWithTheStateNamesAsEventsMoveTheFsm()
		{
			Engine.Reset();
			DoorListener door = BuildDoor();
			Engine.Step();
			Assert.Equal("Closed", door.CurrentStateStr);

			door.SendEvent("close");
			Assert.Equal("Closed", door.CurrentStateStr);
			Assert.Empty(door.calls);

			door.SendEvent("open");
			Assert.Equal(new[] { "OnExited Closed", "OnEntered Opening from Closed", "OnEntered Opened from Opening" }, door.calls);
			Assert.Equal("Opened", door.CurrentStateStr);
			door.SendEvent("jam");
			Assert.Equal("Closed", door.CurrentStateStr);
		}

		[Fact]
		public void AStateWithAnUpdateListenerStaysAndIsUpdatedEachFrameHighestPriorityFirst()
		{
			Engine.Reset();
			DoorListener door = BuildDoor();
			Engine.Step();
			door.SendEvent("open");
			door.calls.Clear();

			door.SendEvent("close");
			Engine.Run(2);

			Assert.Equal("Closing", door.CurrentStateStr);
			Assert.Equal(new[] { "OnEntered Closing", "late Closing", "OnUpdate Closing", "OnUpdate Closing" }, door.calls);

			Object.Destroy(door);
			Engine.Step();
			door.calls.Clear();
			Engine.Step();
			door.GetComponent<PlayMakerFSM>().SendEvent("open");
			Assert.Empty(door.calls);
		}

		private static DoorListener BuildDoor()
		{
			GameObject go = new GameObject("Door");
			go.SetActive(false);
			go.AddComponent<PlayMakerFSM>().Load(DoorGraph);
			DoorListener door = go.AddComponent<DoorListener>();
			go.SetActive(true);
			return door;
		}
	}
}
