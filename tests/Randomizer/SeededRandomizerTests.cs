using System.Collections.Generic;
using System.Linq;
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

		private static string[] Situations(ExpeditionModel _expedition)
		{
			return _expedition.ExpeditionsSituations.Select(situation => situation.type + ":" + string.Join(",", situation.ExpectedOfficerSkills)).ToArray();
		}

		[Fact]
		public void AnExpeditionSavedInTheRunIsReplayedIdentically()
		{
			Engine.Reset();
			Configuration configuration = ScriptableObject.CreateInstance<Configuration>();
			GameObject root = new GameObject("root");
			root.SetActive(false);
			Engine.SetSerialized(root.AddComponent<ConfigurationHolder>(), "gameConfig", configuration);
			root.SetActive(true);
			ExpeditionModel expedition = new ExpeditionModel(3, new SeededRandomizer(42), "artefact", new List<string>());
			DrawSkills(expedition.Randomizer, 3);

			SerializableExpeditionModel saved = JsonMapper.ToObject<SerializableExpeditionModel>(JsonMapper.ToJson(expedition.ToSerializableData()));
			ExpeditionModel loaded = ExpeditionModel.CreateFromData(saved);

			Assert.Equal(expedition.MainSkillForTreasures, loaded.MainSkillForTreasures);
			Assert.Equal(expedition.MainSkillForDangers, loaded.MainSkillForDangers);
			Assert.Equal(Situations(expedition), Situations(loaded));
			Assert.Equal(11, loaded.ExpeditionsSituations.Count);
			Assert.NotEqual(Situations(expedition), Situations(new ExpeditionModel(3, new SeededRandomizer(43), "artefact", new List<string>())));
		}

		[Fact]
		public void ARandomizerSavedInTheRunGoesOnWithTheSameDrawsOrReplaysFromItsStart()
		{
			SeededRandomizer expedition = new SeededRandomizer(1234);
			List<OfficerSkill> drawnBeforeSave = DrawSkills(expedition, 5);

			SeededRandomizer loaded = SavedAndLoaded(expedition);

			Assert.Equal(DrawSkills(expedition), DrawSkills(loaded));

			// a child of no given seed is drawn from its parent: the same for the reloaded one, and it moves both on alike
			Assert.Equal(DrawSkills(expedition.CreateChild()), DrawSkills(loaded.CreateChild()));
			Assert.Equal(DrawSkills(expedition, 5), DrawSkills(loaded, 5));
			Assert.NotEqual(DrawSkills(expedition.CreateChild()), DrawSkills(expedition.CreateChild()));

			// the navigation graph saves its randomizer without its draws: loading it replays the sequence from the seed
			SerializableNavigationModel navigation = new SerializableNavigationModel { currentTurn = 3, graph = new SerializableNavigationGraph { randomizer = expedition.ToSerializableData(setCallCountToSelfValue: false) } };
			SeededRandomizer graph = JsonMapper.ToObject<SerializableNavigationModel>(JsonMapper.ToJson(navigation)).graph.randomizer.ToSeededRandomizer();
			Assert.Equal(drawnBeforeSave, DrawSkills(graph, 5));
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
