/*
 * Holds the tunable inputs for building and running the navigation map: edge padding, system
 * spacing, path and population counts, threat odds, visual factors, alert propagation delays and a
 * debug seed. Padding adds its sides into horizontal and vertical totals. The configuration class
 * derives the average system count, picks a propagation delay for an alert level, and reports
 * whether a fixed seed is set.
 */
using CryingSuns.Navigation;
using System;
using UnityEngine;

namespace CryingSuns
{
	[Serializable]
	public struct Padding
	{
		public float top;
		public float right;
		public float bottom;
		public float left;

		public float Horizontal { get { return right + left; } }

		public float Vertical { get { return top + bottom; } }
	}


	[Serializable]
	public class NavigationConfiguration
	{
		#region Serialized data

		[SerializeField][Tooltip("Edge padding in local units (top, right, bottom, left)")]
		public Padding mapPadding;
		public float minimumDistanceBetweenSystems;
		public float maximumDistanceBetweenSystems;
		/// <summary>
		/// Range only limits values entered in the Unity inspector. Values assigned from code are
		/// not clamped.
		/// </summary>
		[Range(0, 10)]
		public int defaultPropagationDelay;

		[Header("Path Generation")]
		[Range(1, 10)]
		public int pathCount = 4;
		[Range(0, 10)]
		public int holeCount = 2;
		[Range(0f, 1f)]
		public float connectedness = 0.25f;

		[Header("Path Population")]
		[Range(1, 10)]
		public int minAverageSystemCountByPath = 3;
		[Range(1, 10)]
		public int maxAverageSystemCountByPath = 4;
		[Range(1, 10)]
		public float averagePOICountBySystem = 3;
		[Range(2, 10)][Tooltip("Hors soleil")]
		public int maxPOICountBySystem = 4;
		[Range(0, 10)]
		public int averageExpeditionCountByPath = 1;
		[Range(0, 10)]
		public int maxExpeditionCountBySystem = 1;
		[Range(0, 10)]
		public int averageShopCountByPath = 2;
		[Range(0, 10)]
		public int maxShopCountBySystem = 1;
		[Range(0f, 1f)]
		public float overallThreatPresenceProbability = 0.5f;
		[Range(0f, 1f)]
		public float relativeThreatPresenceProbabilityInteractivePOI = 0.5f;

		[Header("Visual Params")]
		public float maxAttractionFactor = 3f;
		public float centralSystemZoneAdjustment = 0.6f;

		[Header("Propagation")]
		[Range(0, 10)]
		public int turnsBeforeHostileAtEntrance = 3;
		[Range(0, 10)]
		public int suspiciousPropagationDelay = 2;

		[Header("Debug")]
		public int fixedMapSeed;

		#endregion

		public float AverageSystemCountByPath
		{
			get
			{
				// The cast happens before the division so the fraction is kept. With the defaults
				// 3 and 4 this gives 3.5, where integer division would give 3.
				return ((float)(minAverageSystemCountByPath + maxAverageSystemCountByPath)) / 2;
			}
		}

		public int GetPropagationDelayFor(NavigationAlertLevel _alertLevel)
		{
			int result = 0;
			// Only Suspicious has its own delay, which defaults to 2. Every other alert level uses
			// defaultPropagationDelay.
			if (_alertLevel == NavigationAlertLevel.Suspicious)
			{
				result = suspiciousPropagationDelay;
			}
			else
			{
				result = defaultPropagationDelay;
			}
			return result;
		}

		/// <summary>
		/// -1 means no fixed seed. Any other value counts as a fixed seed, including the field's
		/// default of 0.
		/// </summary>
		public bool HasFixedMapSeed { get { return fixedMapSeed != -1; }}
	}
}
