/*
 * Value struct holding an Image, a description text and a negative flag.
 */
using UnityEngine.UI;

namespace CryingSuns.Outcomes
{
	public struct FightModifier
	{
		public Image Icon;
		public string description;
		public bool isNegative;
	}
}
