/*
 * Holds a blinking glow and a background image, both assigned in the inspector, and exposes them
 * read-only.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns
{
	public class CriticalCounterViz: MonoBehaviour
	{
		public UIGraphicColorBlink Glow => autoBlinkGlow;
		public Image               Background => background;

		[SerializeField] UIGraphicColorBlink autoBlinkGlow;
		[SerializeField] Image background;
	}
} // End of namespace CryingSuns
