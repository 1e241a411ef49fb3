/*
 * Moves a pulse sprite with a trail along a navigation link, from the system with the higher alert
 * level toward the other, as the link's propagation percentage grows. Start and UpdateSystems set
 * the direction. Update places and turns the pulse each frame, and UpdateColors sizes and tints it
 * according to whether the link is actively propagating.
 */
using DG.Tweening;
using CryingSuns;
using CryingSuns.Tools;
using UnityEngine;
using UnityEngine.UI;
using CryingSuns.Events;

namespace CryingSuns.Navigation {
    public class Pulsation : MonoBehaviour {
        [SerializeField]
        private NavigationSystemLinkViz link;

		[SerializeField]
		private SpriteRenderer pulsation;

		private NavigationSystemViz fromSystem;
		private NavigationSystemViz toSystem;

		private TrailRenderer trailRenderer;
        /// <summary>
        /// Looked up on first access from the pulsation sprite's GameObject and cached after that.
        /// </summary>
        public TrailRenderer TrailRenderer {
			get {
				if(trailRenderer == null) {
					trailRenderer = pulsation.GetComponent<TrailRenderer>();
				}
				return trailRenderer;
			}
		}

		private void Start() {
			UpdateSystems();
			// A lerp factor of 0 places the pulse on the source system.
			this.transform.position = Vector3.Lerp(fromSystem.transform.position, toSystem.transform.position, 0);
			UpdatePulsationOrientation();
		}

        public void UpdateSystems() {
			// When both alert levels are equal, >= makes FirstSystem the source.
			if (link.FirstSystem.SystemModel.AlertLevel >= link.SecondSystem.SystemModel.AlertLevel) {
				fromSystem = link.FirstSystem;
				toSystem = link.SecondSystem;
			} else {
				toSystem = link.FirstSystem;
				fromSystem = link.SecondSystem;
			}
		}

		private bool WillNotPropagate() {
			bool isFromSystemPlayer = fromSystem.SystemModel == GameState.PlayerState.CurrentSystem;
			bool fromSystemAllowsPropagation = fromSystem.SystemModel.ShouldSpreadAlert && fromSystem.SystemModel.AlertLevel.WillPropagateTo(toSystem.SystemModel.AlertLevel);
			return isFromSystemPlayer || !fromSystemAllowsPropagation;
		}

		private void UpdatePulsationOrientation() {
			// Assigning to a Vector2 drops z, so the angle depends only on the x/y offset. Atan2
			// measures from the +x axis, and subtracting 90 degrees turns the sprite's local up
			// axis onto the direction of travel. A target straight above gives 90 - 90 = 0
			// rotation.
			Vector2 dirVec2 = toSystem.transform.position - fromSystem.transform.position;
			Vector3 dirVec3 = dirVec2;
			dirVec3.Normalize();
			float angle = Mathf.Atan2(dirVec3.y, dirVec3.x) * Mathf.Rad2Deg;
			pulsation.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
		}

		/// <summary>
		/// An actively propagating link shows the pulse opaque, at full scale, with a 0.3 trail.
		/// Otherwise the pulse is half transparent, half size, with a 0.15 trail. Either way the
		/// trail fades from this color to a fully transparent copy of it.
		/// </summary>
		private void UpdateColors() { 
			Color color = link.ColorBeingPropagated;
			if(link.IsPropagating) {
				color.a = 1;
				pulsation.transform.localScale = Vector3.one;
				TrailRenderer.widthMultiplier = 0.3f;
			} else {
				color.a = 0.5f;
				pulsation.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				TrailRenderer.widthMultiplier = 0.15f;
			}

			Color transparentColor = new Color(color.r, color.g, color.b, 0);
			pulsation.color = color;
			TrailRenderer.startColor = color;
			TrailRenderer.endColor = transparentColor;
		}

		private void Update() {
			// While the link hides its next propagation, the pulse stays hidden and the direction
			// is re-evaluated every frame, so a change in alert levels is picked up before the
			// pulse shows again.
			if (!link.hideNextPropagation) {
				// A percentage of 1 or more means the pulse has arrived, so it is hidden instead
				// of placed.
				if (link.PercentPropagation >= 1) {
					pulsation.gameObject.SetActive(false);
				} else {
					pulsation.gameObject.SetActive(true);
					this.transform.position = Vector3.Lerp(fromSystem.transform.position, toSystem.transform.position, link.PercentPropagation);
					UpdatePulsationOrientation();
				}
				UpdateColors();
			} else {
				pulsation.gameObject.SetActive(false);
				UpdateSystems();
			}
		}
	}
}
