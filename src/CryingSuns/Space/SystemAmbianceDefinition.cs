/*
 * Describes a star system's look: skybox material and tint, ambient and back-light colours, light
 * rotations and intensities, background layers, and the lists of sun and planet definitions it may
 * host. The picking methods choose from those lists with a SeededRandomizer through tag filters,
 * some of them resolved by id from GameConfig. The lookup methods map between definitions, their
 * ids and their list indices in both directions.
 */
using CryingSuns.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Space
{
	[CreateAssetMenu(menuName = "Crying Suns/Exploration/Ambiance System", fileName = "New System Ambiance")]
	public class SystemAmbianceDefinition : GenericDefinition
	{
		//SKYBOX
		[Header("Skybox")]
		[SerializeField]
		Material skyboxMaterial; //The material to set as material background
		public Material SkyboxMaterial
		{
			get
			{
				return skyboxMaterial;
			}
		}

		[SerializeField]
		Color skyboxTint;
		public Color SkyboxTint
		{
			get
			{
				return skyboxTint;
			}
		}

		//GENERIC AMBIANCE LIGHT
		[Header("General Ambiance Light")]
		[SerializeField, Tooltip("ambianceLightColor will define the scene environment ambient color.")]
		//Colour of the ambiance light
		Color ambianceLightColor = Color.white;
		public Color AmbianceLightColor
		{
			get
			{
				return ambianceLightColor;
			}
		}

		//STELLAR OBJECT LIGHTING
		[Header("Spot ambiance Light")]
		[SerializeField, Tooltip("The ambiance spot light color which will complement the ambiance light on the stellar object")]
		Color stellarObjecBacktLightColor;
		public Color StellarObjectBackLightColor
		{
			get
			{
				return stellarObjecBacktLightColor;
			}
		}


		[SerializeField, Range(0f, 1f), Tooltip("influenceTowardsAmbianceLight defines a ratio defining which color will appy most between ambianceLightColor and stellarObjectLightColor")]
		float influenceTowardsAmbianceLight;
		public float InfluenceTowardsAmbianceLight
		{
			get
			{
				return influenceTowardsAmbianceLight;
			}
		}

		[SerializeField, Tooltip("The angle on which the light spot will lighten the stellar object")]
		Vector3 sunlightRotation = new Vector3(170, -65, -110); //The rotation of the spot light
		public Vector3 SunLightRotation
		{
			get
			{
				return sunlightRotation;
			}
		}

		[SerializeField]
		float sunLightIntensity;
		public float SunLightIntensity
		{
			get
			{
				return sunLightIntensity;
			}
		}

		[SerializeField] //The rotation of the back light
		Vector3 backlightRotation = new Vector3(170, -65, -110);
		public Vector3 BackLightRotation
		{
			get
			{
				return backlightRotation;
			}
		}

		[SerializeField]
		float backLightIntensity;
		public float BackLightIntensity
		{
			get
			{
				return backLightIntensity;
			}
		}



		//BACKGROUND LAYERS
		[Header("Background Layers")]
		[SerializeField]
		AmbianceBackgroundLayer[] backgroundLayers;
		public IEnumerable<AmbianceBackgroundLayer> BackgroundLayers
		{
			get
			{
				return backgroundLayers;
			}
		}

		//POSSIBLE STELLAR OBJECTS
		[Header("Stellar Object Definitions available in System")]
		public List<SunAmbianceDefinition> sunsDefinitions;
		/// <summary>
		/// The lookup and pick methods read this list without null checks, so the asset has to
		/// assign it.
		/// </summary>
		public List<StellarObjectAmbianceDefinition> planetsDefinitions = null;


		/// <summary>
		/// A null or empty filter id falls back to the filter definition with id "standard-sun".
		/// The result is null whenever that filter definition is not returned.
		/// </summary>
		public SunAmbianceDefinition GetRandomSunAmbiance(SeededRandomizer _randomizer, string _filterId = "")
		{
			if (string.IsNullOrEmpty(_filterId))
			{
				return GetSunDefinitionFromFilterId("standard-sun", _randomizer);
			}
			else
			{
				return GetSunDefinitionFromFilterId(_filterId, _randomizer);
			}
		}

		private List<SunAmbianceDefinition> previousSunsDefinitions = null;
		private List<StellarObjectAmbianceDefinition> previousPlanetsDefinitions = null;

		public StellarObjectAmbianceDefinition GetRandomPlanetAmbiance(SeededRandomizer _randomizer)
		{
			// Picks among planets whose tags pass "!special"; the string becomes a TagFilter
			// through a conversion declared on that type.
			return ((TagFilter)"!special").EnsurePick(planetsDefinitions, _randomizer);
		}




		public SunAmbianceDefinition GetSunDefinitionFromFilterId(string _filterId, SeededRandomizer _randomizer)
		{
			// A missing filter yields null here rather than a fallback pick.
			var filter = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _filterId);

			SunAmbianceDefinition result = null;
			if (filter != null)
			{
				result = filter.Filter.EnsurePick(sunsDefinitions, _randomizer);
			}
			return result;
		}

		public StellarObjectAmbianceDefinition GetPlanetDefinitionFromFilterId(string _filterId, SeededRandomizer _randomizer)
		{
			TagFilterDefinition filter;
			// Unlike the sun variant, an unknown id logs a warning and falls back to the
			// "background-planet-any" filter instead of returning null.
			if (GameConfig.DefinitionExists(DatabaseType.TagFilters, _filterId))
			{
				filter = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, _filterId);
			}
			else
			{
				Debug.LogWarning("Used a default TagFilter to choose system ambiance planet");
				filter = GameConfig.GetDefinition<TagFilterDefinition>(DatabaseType.TagFilters, "background-planet-any");
			}

			return filter.Filter.EnsurePick(planetsDefinitions, _randomizer);
		}



		/// <summary>
		/// Valid indices run from 0 to Count-1. Any other index fails an assertion and then returns
		/// the first sun; for example, index 5 with three suns gives sunsDefinitions[0]. With an
		/// empty list, that fallback throws ArgumentOutOfRangeException.
		/// </summary>
		public SunAmbianceDefinition GetSunAmbianceDefinitionByIndex(int _index)
		{
			if (sunsDefinitions.Count > _index && _index >= 0)
			{
				return sunsDefinitions[_index];
			}

			Assert.IsTrue(false, "GetSunAmbianceDefinitionByIndex index out of bounds " + _index + " max is " + sunsDefinitions.Count);
			return sunsDefinitions[0];
		}

		/// <summary>
		/// Returns the first sun whose Id equals _id. When none matches, _ensurePick asserts and
		/// returns the first sun, and otherwise the method returns null.
		/// </summary>
		public SunAmbianceDefinition GetSunAmbianceDefinitionById(string _id, bool _ensurePick = true)
		{
			foreach (var def in this.sunsDefinitions)
			{
				if (def.Id == _id)
				{
					return def;
				}
			}

			if (_ensurePick)
			{
				Assert.IsTrue(false, "The requested sun definition was not found " + _id);
				return GetSunAmbianceDefinitionByIndex(0);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// IndexOf returns -1 for a definition that is not in the list, and
		/// GetSunAmbianceDefinitionByIndex treats -1 as out of range.
		/// </summary>
		public int GetSunAmbianceDefinitionIndex(SunAmbianceDefinition _def)
		{
			return sunsDefinitions.IndexOf(_def);
		}




		/// <summary>
		/// Same matching and fallback as the sun lookup, applied to planetsDefinitions.
		/// </summary>
		public StellarObjectAmbianceDefinition GetStellarObjectAmbianceDefinitionById(string _id, bool _ensurePick = true)
		{
			foreach (var def in this.planetsDefinitions)
			{
				if (def.Id == _id)
				{
					return def;
				}
			}

			if (_ensurePick)
			{
				Assert.IsTrue(false, "The requested stellar object definition was not found " + _id);
				return GetStellarObjectAmbianceDefinitionByIndex(0);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// -1 is the "no planet" index, matching what GetStellarObjectAmbianceDefinitionIndex
		/// returns for a definition not in the list such as null. This lets a missing planet
		/// round-trip through its index as null. Other out-of-range values assert and return the
		/// first planet.
		/// </summary>
		public StellarObjectAmbianceDefinition GetStellarObjectAmbianceDefinitionByIndex(int _index)
		{
			if (_index == -1)
			{
				//No background planet found
				return null;
			}
			else if (_index >= 0 && _index < planetsDefinitions.Count)
			{
				return planetsDefinitions[_index];
			}
			else
			{
				Assert.IsTrue(false, "GetStellarObjectAmbianceDefinitionByIndex index out of bounds " + _index + " max is " + planetsDefinitions.Count);
				return planetsDefinitions[0];
			}
		}

		public int GetStellarObjectAmbianceDefinitionIndex(StellarObjectAmbianceDefinition _def)
		{
			return planetsDefinitions.IndexOf(_def);
		}

	}
}
