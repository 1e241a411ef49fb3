/*
 * Selects between the Simple and Advanced feature modes.
 */
using UnityEngine;

namespace LineWorks
{
	public enum FeatureMode
	{
		Simple,
		Advanced
	}
}
