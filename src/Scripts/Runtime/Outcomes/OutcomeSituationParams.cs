using UnityEngine.UI;
using GameDataEditor;

namespace CryingSuns.Outcomes
{
	public struct FightModifier
	{
		public Image Icon;
		public string description;
		public bool isNegative;
	}
}
