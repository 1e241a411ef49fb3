/*
 * Drives three components through animator controllers loaded from Resources, stepping the engine
 * a set number of times between checks. Each test then checks the animator's current state, what
 * the component reports, and what it destroys or posts. The door command is read from the
 * controller's private lastReceivedCommand by reflection. The dialog test counts sounds only from
 * the AkSoundEngine stub's record made after its own start, so events posted by earlier tests
 * don't count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CryingSuns.Battleships;
using CryingSuns.Dialogs;
using TMPro;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Animation
{
	[Collection("Engine")]
	public class AnimatorTests
	{
		/// <summary>
		/// Compares the name of layer 0's current state.
		/// </summary>
		private static bool InState(Animator _animator, string _state) => _animator.GetCurrentAnimatorStateInfo(0).IsName(_state);

		/// <summary>
		/// GetField returns null if the field is renamed, and GetValue on that null then fails the
		/// test with a NullReferenceException.
		/// </summary>
		private static CommandType LastCommand(BattleshipDoorController _doors)
			=> (CommandType)typeof(BattleshipDoorController).GetField("lastReceivedCommand", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_doors);

		[Fact]
		public void TheSquadronDoorsOpenAndCloseThroughTheirStateBehaviours()
		{
			Engine.Reset();
			GameObject go = new GameObject("SquadronDoors");
			// Kept inactive until the animator has its controller and the door controller is
			// added, so both start together.
			go.SetActive(false);
			Animator animator = go.AddComponent<Animator>();
			animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/BattleshipDoors");
			BattleshipDoorController doors = go.AddComponent<BattleshipDoorController>();
			go.SetActive(true);
			// One step lets the animator enter its default state.
			Engine.Step();
			Assert.True(InState(animator, "ClosedDoors"));

			doors.StartOpeningDoors();
			Engine.Run(10);
			Assert.True(InState(animator, "OpeningDoors"));
			// Closing is asked while the doors are still opening; 25 steps later the animator is
			// closing with Close still held, and once closed the command is back to None.
			doors.StartClosingDoors();
			Engine.Run(25);
			Assert.True(InState(animator, "ClosingDoors"));
			Assert.Equal(CommandType.Close, LastCommand(doors));
			Engine.Run(30);

			Assert.True(InState(animator, "ClosedDoors"));
			Assert.Equal(CommandType.None, LastCommand(doors));
		}

		[Fact]
		public void AProjectileImpactDestroysItselfAtTheEndOfItsAnimation()
		{
			Engine.Reset();
			GameObject prefab = Engine.CreatePrefab("ProjectileImpact", typeof(Animator));
			prefab.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/ProjectileImpact");

			// The instance must survive 20 steps and be destroyed within 40; Unity's == reports a
			// destroyed object as null, while the prefab it was copied from stays.
			GameObject impact = Object.Instantiate(prefab, Vector3.one, Quaternion.identity, null);
			Engine.Run(20);
			Assert.True(impact != null);
			Engine.Run(20);

			Assert.True(impact == null);
			Assert.True(prefab != null);
		}
	

		[Fact]
		public void AnAnimatedDialogViewTellsItIsShownOnceItHasAppearedAndHiddenOnceItHasDisappeared()
		{
			Engine.Reset();
			GameObject go = new GameObject("DialogView");
			go.SetActive(false);
			// The view's object is set up inactive, like the door test, so its label is set before
			// it starts.
			go.AddComponent<CanvasGroup>();
			go.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/AnimatedDialogView");
			AnimatedDialogView view = go.AddComponent<AnimatedDialogView>();
			GameObject speaker = new GameObject("Speaker");
			speaker.transform.SetParent(go.transform);
			Engine.SetSerialized(view, "speakerLabel", speaker.AddComponent<TextMeshProUGUI>());
			List<string> told = new List<string>();
			view.Shown += _view => told.Add("shown");
			view.Hidden += _view => told.Add("hidden");
			// Events posted before Show are skipped below, so only this view's sounds are
			// compared.
			int posted = AkSoundEngine.Posted.Count;

			view.Show();
			// Shown is raised only after the appearing animation: not within 20 steps, but by 35.
			Engine.Run(20);
			Assert.Empty(told);
			Engine.Run(15);
			Assert.Equal(new[] { "shown" }, told);
			view.Hide();
			Engine.Run(35);

			Assert.Equal(new[] { "shown", "hidden" }, told);
			// After hiding, the view's own object is inactive.
			Assert.False(go.activeSelf);
			// Of the events posted since the count, only those naming Bubble are compared: exactly
			// these two, in this order.
			Assert.Equal(new[] { "Play_DialogCenterBubbleBuilding", "Play_DialogCenterBubbleDeconstructing" },
				AkSoundEngine.Posted.Skip(posted).Select(_e => _e.eventName).Where(_e => _e.Contains("Bubble")));
		}
}
}
