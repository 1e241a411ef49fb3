/*
 * Shows the tag while the given officer reports being damaged.
 */
using UnityEngine;

namespace CryingSuns
{
	public class InjuredTagUi: MonoBehaviour
	{
		
		public void UpdateHealthStatus(IOfficer _officer)
		{
			gameObject.SetActive(_officer.Damaged);
		}
	}
}
