/*
 * Checks that each kind of generated name comes from the English lists: person, NPC, commando and
 * point-of-interest names. Twelve draws of each kind must hold no MT: marker of an untranslated
 * key and no unreplaced {{ variable. The twelve must also not all be the same name.
 */
using System;
using System.Linq;
using System.Reflection;
using CryingSuns.Navigation;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using Xunit;

namespace CryingSuns.Tests.Internationalization
{
	[Collection("Engine")]
	public class NameTests
	{
		[Fact]
		public void EachKindOfGeneratedNameReadsFromTheEnglishListsAndDrawsDiffer()
		{
			Engine.Reset();
			// Translations and the name generator are reset, and the randomizer is seeded with 24,
			// so every run draws the same sequence.
			i18n.CleanSingleton();
			NameGenerator.ResetNamesGeneration();
			SeededRandomizer randomizer = new SeededRandomizer(24);
			// The points of interest and the star map name their planets, stars and stations through this internal method.
			MethodInfo poiName = typeof(NameGenerator).GetMethod("GetRandomPOIName", BindingFlags.NonPublic | BindingFlags.Static);
			// Called by reflection with the category, null, and the shared randomizer as its three
			// arguments.
			Func<POICategory, string> poi = _category => (string)poiName.Invoke(null, new object[] { _category, null, randomizer });
			Func<string>[] kinds =
			{
				() => NameGenerator.PickRandomPersonName(randomizer, PersonGender.Female),
				() => NameGenerator.PickRandomPersonName(randomizer, PersonGender.Male),
				() => NameGenerator.PickRandomFullNameForNpc("civilian.female"),
				() => NameGenerator.PickRandomFullNameForNpc("housekb.male.captain", randomizer),
				() => NameGenerator.PickRandomFullNameForNpc("church.male", randomizer),
				() => NameGenerator.PickRandomCommandoName(randomizer),
				() => poi(POICategory.Planet),
				() => poi(POICategory.Sun),
				() => poi(POICategory.Station),
			};

			foreach (Func<string> kind in kinds)
			{
				string[] names = Enumerable.Range(0, 12).Select(_ => kind()).ToArray();
				Assert.All(names, _name => Assert.DoesNotContain("MT:", _name));
				Assert.All(names, _name => Assert.DoesNotContain("{{", _name));
				// Only twelve identical draws fail here; a single repeated name among them still
				// passes.
				Assert.True(names.Distinct().Count() > 1, string.Join(", ", names));
			}
		}
	}
}
