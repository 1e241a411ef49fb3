/*
 * Extends the stellar object ambiance asset with sun-only colours: halo, tinted-white halo, flare
 * and rim. StellarAmbianceManager blends the sun light toward the rim colour and the lens flare
 * toward the flare colour. folderTag is a static tag instance for other code to compare against.
 */
using CryingSuns.Tools;
using UnityEngine;

namespace CryingSuns.Space
{
	[CreateAssetMenu(menuName = "Crying Suns/Exploration/Ambiance Sun", fileName = "New Sun Ambiance")]

	public class SunAmbianceDefinition : StellarObjectAmbianceDefinition
	{
		static public Tag folderTag = new Tag("with-folder");

		// SUN SPECIFIC
		[Header("Sun specific")]
		[SerializeField, Tooltip("Color of the halos, alpha is ignored")]
		Color sunHaloColor;
		public Color SunHaloColor
		{
			get
			{
				return sunHaloColor;
			}
		}

		[SerializeField, Tooltip("Tinted white")]
		Color tintedWhiteSunHaloColor;
		public Color TintedWhiteSunHaloColor
		{
			get
			{
				return tintedWhiteSunHaloColor;
			}
		}

		[SerializeField, Tooltip("Color of the flare")]
		Color sunFlareColor;
		public Color SunFlareColor
		{
			get
			{
				return sunFlareColor;
			}
		}

		[SerializeField, Tooltip("Rim Color On Planets")]
		Color sunRimColor;
		public Color SunRimColor
		{
			get
			{
				return sunRimColor;
			}
		}
	}
}
