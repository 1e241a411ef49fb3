/*
 * Checks which Wwise events sound triggers and weapon context links post, as recorded by the
 * AkSoundEngine stub. Nothing in the stub clears its posted list, so each test takes the count
 * first and compares against that count rather than zero.
 */
using System.Linq;
using CryingSuns.Fight;
using CryingSuns.Tools.Audio;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Audio
{
	[Collection("Engine")]
	public class WwiseEventLinksTests
	{
		/// <summary>
		/// soundId is set while the speaker is inactive, so the trigger has it before it starts.
		/// </summary>
		private static SoundTrigger AddSoundTrigger(WwiseEventLinkNames _soundId)
		{
			GameObject speaker = new GameObject("Speaker " + _soundId);
			speaker.SetActive(false);
			SoundTrigger trigger = speaker.AddComponent<SoundTrigger>();
			Engine.SetSerialized(trigger, "soundId", _soundId);
			speaker.SetActive(true);
			return trigger;
		}

		[Fact]
		public void ASoundTriggerPostsTheWwiseEventLinkedToItsNameAndALinkWithNoEventPostsNothing()
		{
			Engine.Reset();
			SoundTrigger victory = AddSoundTrigger(WwiseEventLinkNames.FightVictory);
			// COMPONENT_LINK has no event, so its Play posts nothing and the count rises by only
			// one.
			SoundTrigger unlinked = AddSoundTrigger(WwiseEventLinkNames.COMPONENT_LINK);
			int posted = AkSoundEngine.Posted.Count;

			victory.Play();
			unlinked.Play();

			Assert.Equal(posted + 1, AkSoundEngine.Posted.Count);
			AkSoundEngine.PostedEvent sound = AkSoundEngine.Posted.Last();
			Assert.Equal("Play_FightVictory", sound.eventName);
			Assert.NotNull(sound.gameObject);
		}

		[Fact]
		public void AWeaponPostsTheEventOfItsSoundContextAndNothingForAContextItDoesNotHave()
		{
			Engine.Reset();
			BattleshipWeaponDefinition weapon = ScriptableObject.CreateInstance<BattleshipWeaponDefinition>();
			int posted = AkSoundEngine.Posted.Count;

			// On a fresh definition, the impact context posts Play_weapon_impact, while
			// "destruction", a context it lacks, posts nothing.
			WwiseEventLinks.TriggerContextualLink(weapon, BattleshipWeaponDefinition.WEAPON_IMPACT_CONTEXT);
			WwiseEventLinks.TriggerContextualLink(weapon, "destruction");

			Assert.Equal(posted + 1, AkSoundEngine.Posted.Count);
			Assert.Equal("Play_weapon_impact", AkSoundEngine.Posted.Last().eventName);
		}
	}
}
