/*
 * Animates a UI Graphic's material as a moving gradient band made of a tail fade, an opaque part
 * and a head fade, and can then grow the RectTransform along a curve. Update advances the phase,
 * keeps the three lengths within 1 and marks the material dirty. UGUI then calls
 * GetModifiedMaterial, which copies the base material into a private one and writes the animated
 * values. Clicking the object toggles the animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CryingSuns.Rendering {

	public class GradientTextureAnimation : MonoBehaviour, IMaterialModifier {

		private Graphic graphic;
		public Graphic Graphic {
			get {
				if (this.graphic == null) {
					this.graphic = GetComponent<Graphic> ();
				}
				return this.graphic;
			}
		}

		[SerializeField]
		[Range( 0.0f, 1.0f )]
		private float tailFadeLength;


		[SerializeField]
		[Range( 0.0f, 1.0f )]
		private float opaquePartLength;

		public Color color;
		public float OpaquePartLength {
			set {
				opaquePartLength = value;
				Graphic.SetMaterialDirty ();
			}
		}

		[SerializeField]
		[Range( 0.0f, 1.0f )]
		private float headFadeLength;

		[SerializeField]
		[Range(0.1f, 5.0f )]
		private float animationDuration;

		[SerializeField]
		private bool animationLoop;

		[SerializeField]
		private bool finishInWhite;

		private Vector2 initialSize;
		[SerializeField]
		private Vector2 size;
		[SerializeField]
		private AnimationCurve resizeCurse;
		[SerializeField]
		[Range( 0.1f, 5.0f )]
		private float resizeDuration = 0.5f;
		private bool resize;

		[SerializeField]
		private bool isTurnedOn;
		[SerializeField]
		private bool forceResize;

		[SerializeField]
		private UnityEvent callback;

		// Animation variables
		private float animationPhaseShift;
		private float resizeAnimationTimer;
		

		private Material myMat;

		private void Start () {
			initialSize = GetComponent<RectTransform> ().sizeDelta;
		}

		public void Update () {

			if (isTurnedOn) {
				// One full phase sweep from 1 to 0 takes animationDuration seconds; without
				// looping or finishInWhite, the phase keeps falling below zero.
				float delta = Time.deltaTime / animationDuration;
				animationPhaseShift -= delta;
				AdjustLengths ();
				if (animationLoop) {
					if (animationPhaseShift < 0f) {
						animationPhaseShift = 1f;
					}
				} else if (finishInWhite) {
					// The phase stops at 0 while the opaque part grows at the same rate. Once it
					// passes 1, the animation stops and a resize starts if size is non-zero.
					animationPhaseShift = Mathf.Max (animationPhaseShift, 0f);
					opaquePartLength += delta;
					if (opaquePartLength > 1.0f) {
						opaquePartLength = 1.0f;
						isTurnedOn = false;

						// If the gameObject is supposed to resize
						if(size.x != 0 || size.y != 0)
							StartResize ();
					}
				}

				Graphic.SetMaterialDirty ();
			}

			if(resize)
			{
				resizeAnimationTimer += Time.deltaTime;
				// With a duration of 0.5, a timer of 0.25 s gives 0.5; the last step uses exactly
				// 1 before the callback fires.
				float resizePercent = resizeAnimationTimer/resizeDuration;

				if (resizePercent < 1)
				{
					Resize(resizePercent);
				} else {
					Resize (1.0f);
					resize = false;
					if (callback != null)
						callback.Invoke ();
				}
			}

			if(forceResize)
			{
				// forceResize is an inspector toggle that starts one resize and then clears
				// itself.
				StartResize();
				forceResize = false;
			}
		}

		public void StartResize(){
			resize = true;
			resizeAnimationTimer = 0f;
		}

		/// <summary>
		/// Adds the curve-scaled size to the size captured in Start, so curve values of 0 and 1
		/// give the original size and the original plus size.
		/// </summary>
		private void Resize(float percent){
			Vector2 change = size * resizeCurse.Evaluate(percent);
			GetComponent<RectTransform>().sizeDelta = initialSize + change;
		}

		/// <summary>
		/// Trims the head first, then the tail, so the three lengths never sum past 1; opaque 0.6,
		/// tail 0.3 and head 0.3 give a head of 0.1.
		/// </summary>
		private void AdjustLengths () {
			// Weird results can happen otherwise
			if (opaquePartLength > 1.0f) {
				opaquePartLength = 1.0f;
				tailFadeLength = 0.0f;
				headFadeLength = 0.0f;
			}
			else if (opaquePartLength + tailFadeLength > 1.0f) {
				tailFadeLength = 1.0f - opaquePartLength;
				headFadeLength = 0.0f;
			}
			else if ((opaquePartLength + tailFadeLength + headFadeLength) > 1.0f) {
				headFadeLength = 1.0f - opaquePartLength - tailFadeLength;
			}
		}

		public Material GetModifiedMaterial (Material _baseMaterial) {
			// Need to initialize ourselves
			if (myMat == null) {
				// A single private copy is made on first use; later calls refresh it from the base
				// material, so changes to the base still show beneath the animated values.
				myMat = new Material (_baseMaterial);
				myMat.hideFlags = HideFlags.HideAndDontSave;
			} else {
				myMat.CopyPropertiesFromMaterial (_baseMaterial);
			}

			myMat.SetFloat ("_AnimationPhaseShift", this.animationPhaseShift);
			myMat.SetColor ("_Color", this.color);
			myMat.SetFloat ("_TailLengthPercent", this.tailFadeLength);
			myMat.SetFloat ("_LengthPercent", this.opaquePartLength);
			myMat.SetFloat ("_HeadLengthPercent", this.headFadeLength);

			return myMat;
		}

		private void OnMouseDown () {
			this.isTurnedOn = !this.isTurnedOn;
		}
	}
}
