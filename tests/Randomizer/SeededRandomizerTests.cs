/*
 * Checks that SeededRandomizer state survives a JSON round trip and that
 * GameObjectContentRandomizer picks by weight. Skills drawn through SkillsAndJobs serve as a
 * comparable trace of a randomizer's sequence, and SavedAndLoaded writes and reads a value with
 * LitJson as a save would.
 */
using System.Collections.Generic;
using System.Linq;
using CryingSuns.Expedition;
using CryingSuns.Tools;
using LitJson;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Randomizer
{
	[Collection("Engine")]
	public class SeededRandomizerTests
	{
		private static List<OfficerSkill> DrawSkills(SeededRandomizer _randomizer, int _count = 30)
		{
			List<OfficerSkill> skills = new List<OfficerSkill>();
			for (int i = 0; i < _count; i++)
			{
				skills.Add(SkillsAndJobs.GetRandomSkill(_randomizer));
			}
			return skills;
		}

		private static T SavedAndLoaded<T>(T _saved)
		{
			return JsonMapper.ToObject<T>(JsonMapper.ToJson(_saved));
		}

		[Fact]
		public void TheRunsRandomizersGoOnWhereTheyWereAndTheNavigationGraphsReplaysFromItsSeed()
		{
			SeededRandomizer run = new SeededRandomizer(1234);
			List<OfficerSkill> drawnBeforeSave = DrawSkills(run, 5);

			// as the run state saves its run's and sector's randomizers
			SeededRandomizer loaded = SavedAndLoaded(run.ToSerializableData()).ToSeededRandomizer();

			// run has already made 5 draws; the loaded copy must continue after them and give the
			// same next 30 skills.
			Assert.Equal(DrawSkills(run), DrawSkills(loaded));

			// as the navigation graph saves its randomizer, without its draws: loading it replays the sequence from the seed
			Assert.Equal(drawnBeforeSave, DrawSkills(SavedAndLoaded(run.ToSerializableData(setCallCountToSelfValue: false)).ToSeededRandomizer(), 5));
		}

		[Fact]
		public void TheContentRandomizerShowsOneObjectPickedAsItsWeightsSay()
		{
			Engine.Reset();
			GameObject[] skins = { new GameObject("never"), new GameObject("rare"), new GameObject("common") };
			GameObject host = new GameObject("skin");
			host.SetActive(false);
			GameObjectContentRandomizer content = host.AddComponent<GameObjectContentRandomizer>();
			Engine.SetSerialized(content, "objectsToDisplay", skins.ToList());
			Engine.SetSerialized(content, "weights", new List<float> { 0f, 1f, 3f });
			host.SetActive(true);

			int[] shown = new int[skins.Length];
			// Over 400 seeds, weights 0, 1 and 3 give common an expected 300 picks and rare 100;
			// the range 270 to 330 allows 30 either way, and the zero weight must not be picked at
			// all.
			for (int seed = 0; seed < 400; seed++)
			{
				content.RandomizeContent(new SeededRandomizer(seed));
				// Each randomization must leave exactly one skin active.
				Assert.Single(skins, skin => skin.activeSelf);
				shown[System.Array.FindIndex(skins, skin => skin.activeSelf)]++;
			}

			Assert.Equal(0, shown[0]);
			Assert.InRange(shown[2], 270, 330);
		}
	}
}
