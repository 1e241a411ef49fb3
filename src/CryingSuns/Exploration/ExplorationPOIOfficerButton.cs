/*
 * Sets the button caption to "Select" followed by the given officer name.
 */
using CryingSuns.Tools.Internationalization;
using TMPro;
using UnityEngine;

namespace CryingSuns.Exploration {
	public class ExplorationPOIOfficerButton : MonoBehaviour {
		[SerializeField] private TextMeshProUGUI buttonText;

		public void SetOfficerButtonLabel(string _officerName) {
			buttonText.text = "Select " + _officerName;
		}
	}
}
