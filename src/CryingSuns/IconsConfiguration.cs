/*
 * Groups shared UI sprites in one serializable block, along with a faction icon table that is
 * searched by faction name.
 */
using System;
using UnityEngine;

namespace CryingSuns
{
	[Serializable]
	public class IconsConfiguration
	{
		#region Serialized data

		[SerializeField]
		private Sprite saveErrorIconSprite;
		[SerializeField]
		private FactionIcon[] factionIcons;
		[SerializeField]
		private Sprite damageIcon;
		[SerializeField]
		private Sprite stunIcon;
		[SerializeField]
		private Sprite damageOnDeathIcon;
		[SerializeField]
		private Sprite buffIcon;
		[SerializeField]
		private Sprite debuffIcon;
		[SerializeField]
		private Sprite dockHealIcon;
		[SerializeField]
		private Sprite kraftedIcon;

		#endregion

		public Sprite SaveErrorIconSprite { get { return saveErrorIconSprite; } }

		public FactionIcon[] FactionIcons { get { return factionIcons; } }

		public Sprite DamageIcon { get { return damageIcon; } }

		public Sprite StunIcon { get { return stunIcon; } }

		public Sprite DamageOnDeathIcon { get { return damageOnDeathIcon; } }

		public Sprite BuffIcon { get { return buffIcon; } }

		public Sprite DebuffIcon { get { return debuffIcon; } }

		public Sprite DockHealIcon { get { return dockHealIcon; } }

		public Sprite KraftedIcon { get { return kraftedIcon; } }

		public Sprite GetIconForFaction(FactionName _factionName)
		{
			Sprite result = null;
			// The loop scans every entry without stopping early, so if faction names repeat, the
			// last match wins. No match returns null, and a null array throws when the foreach
			// starts.
			foreach(FactionIcon factionIcon in factionIcons)
			{
				if (_factionName == factionIcon.FactionName)
					result = factionIcon.Icon;
			}
			return result;
		}
	}
}
