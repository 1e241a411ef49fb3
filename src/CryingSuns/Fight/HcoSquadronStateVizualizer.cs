/*
 * Unity component holding a state sprite and per-state colors for a squadron visual; in the shown
 * code it only keeps the sprite hidden.
 */
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns.Fight
{
	public class HcoSquadronStateVizualizer : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer stateVisualizeSprite = default;
		[SerializeField]
		private Color idleColor = default;
		[SerializeField]
		private Color movingColor = default;
		[SerializeField]
		private Color fleeingColor = default;
		[SerializeField]
		private Color skirmishColor = default;
		[SerializeField]
		private Color beingRemovedColor = default;

		private HcoSquadronViz squadronViz = null;
		private bool showHcoState = false;


		void Start()
		{
			DeactivateHcoStateVisualizer();
		}

		void DeactivateHcoStateVisualizer()
		{
			stateVisualizeSprite.gameObject.SetActive(false);
		}

		/// <summary>
		/// Awake runs before Start, so this checks that the sprite was saved inactive, and Start
		/// then hides it in any case.
		/// </summary>
		private void Awake()
		{
			Assert.IsFalse(stateVisualizeSprite.gameObject.activeSelf, "State visualizer should not be active as a default state");
		}
	}
}
