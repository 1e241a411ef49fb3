using System.Collections.Generic;
using System.Linq;
using CryingSuns;
using CryingSuns.Expedition;
using CryingSuns.Serialization.Expedition;
using CryingSuns.Serialization.Navigation;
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

		private static SeededRandomizer SavedAndLoaded(SeededRandomizer _randomizer)
		{
			SerializableExpeditionModel saved = new SerializableExpeditionModel { expeditionType = "artefact", randomizer = _randomizer.ToSerializableData(true), expeditionModifiers = new List<string>() };
			return JsonMapper.ToObject<SerializableExpeditionModel>(JsonMapper.ToJson(saved)).randomizer.ToSeededRandomizer();
		}

		[Fact]
		public void ARandomizerSavedInTheRunGoesOnWithTheSameDrawsOrReplaysFromItsStart()
		{
			SeededRandomizer expedition = new SeededRandomizer(1234);
			List<OfficerSkill> drawnBeforeSave = DrawSkills(expedition, 5);

			SeededRandomizer loaded = SavedAndLoaded(expedition);

			Assert.Equal(DrawSkills(expedition), DrawSkills(loaded));

			// the navigation graph saves its randomizer without its draws: loading it replays the sequence from the seed
			SerializableNavigationModel navigation = new SerializableNavigationModel { currentTurn = 3, graph = new SerializableNavigationGraph { randomizer = expedition.ToSerializableData(setCallCountToSelfValue: false) } };
			SeededRandomizer graph = JsonMapper.ToObject<SerializableNavigationModel>(JsonMapper.ToJson(navigation)).graph.randomizer.ToSeededRandomizer();
			Assert.Equal(drawnBeforeSave, DrawSkills(graph, 5));
		}

		[Fact]
		public void ChildStreamsOfAReloadedRandomizerAreTheOnesOfTheOriginal()
		{
			// ExpeditionModel draws its main skills from CreateChild(0) and CreateChild(1), before and after a reload
			SeededRandomizer expedition = new SeededRandomizer(99);
			List<OfficerSkill> treasures = DrawSkills(expedition.CreateChild(0));
			List<OfficerSkill> dangers = DrawSkills(expedition.CreateChild(1));
			DrawSkills(expedition, 7);
			SeededRandomizer loaded = SavedAndLoaded(expedition);

			Assert.Equal(treasures, DrawSkills(loaded.CreateChild(0)));
			Assert.NotEqual(treasures, dangers);

			// a child of no given seed is drawn from its parent: the same for the reloaded one, and it moves both on alike
			Assert.Equal(DrawSkills(expedition.CreateChild()), DrawSkills(loaded.CreateChild()));
			Assert.Equal(DrawSkills(expedition, 5), DrawSkills(loaded, 5));
			Assert.NotEqual(DrawSkills(expedition.CreateChild()), DrawSkills(expedition.CreateChild()));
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
			for (int seed = 0; seed < 400; seed++)
			{
				content.RandomizeContent(new SeededRandomizer(seed));
				Assert.Single(skins, skin => skin.activeSelf);
				shown[System.Array.FindIndex(skins, skin => skin.activeSelf)]++;
			}

			Assert.Equal(0, shown[0]);
			Assert.InRange(shown[2], 270, 330);
		}
	}
}
