using System.Reflection;
using CryingSuns.Battleships;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Animation
{
	[Collection("Engine")]
	public class AnimatorTests
	{
		private static bool InState(Animator _animator, string _state) => _animator.GetCurrentAnimatorStateInfo(0).IsName(_state);

		private static CommandType LastCommand(BattleshipDoorController _doors)
			=> (CommandType)typeof(BattleshipDoorController).GetField("lastReceivedCommand", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_doors);

		[Fact]
		public void TheSquadronDoorsOpenAndCloseThroughTheirStateBehaviours()
		{
			Engine.Reset();
			GameObject go = new GameObject("SquadronDoors");
			go.SetActive(false);
			Animator animator = go.AddComponent<Animator>();
			animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/BattleshipDoors");
			BattleshipDoorController doors = go.AddComponent<BattleshipDoorController>();
			go.SetActive(true);
			Engine.Step();
			Assert.True(InState(animator, "ClosedDoors"));

			doors.StartOpeningDoors();
			Engine.Run(10);
			Assert.True(InState(animator, "OpeningDoors"));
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

			GameObject impact = Object.Instantiate(prefab, Vector3.one, Quaternion.identity, null);
			Engine.Run(20);
			Assert.True(impact != null);
			Engine.Run(20);

			Assert.True(impact == null);
			Assert.True(prefab != null);
		}
	}
}
