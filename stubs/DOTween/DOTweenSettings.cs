// Stand-in for DOTween's settings asset, written from this project's calls.
using UnityEngine;

namespace DG.Tweening.Core
{
	/// <summary>The settings asset the game loads from Resources; a holder of what is set on it.</summary>
	public class DOTweenSettings : ScriptableObject
	{
		public bool useSafeMode = true;
	}
}
