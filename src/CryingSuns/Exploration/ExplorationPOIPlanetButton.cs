/*
 * Writes the given text into the button caption; the default empty string clears it.
 */
using CryingSuns.Navigation;
using CryingSuns.Tools.Internationalization;
using TMPro;
using UnityEngine;

namespace CryingSuns.Exploration {
	public class ExplorationPOIPlanetButton : MonoBehaviour {
		[SerializeField] private TextMeshProUGUI buttonText;

		public void SetExpeditionButtonLabel(POI _planet, string _text = "") {
			buttonText.text = _text;
		}
	}
}
